/*
 * Lays out the choice window for two or three options by showing the matching buttons, offsetting
 * the grid and repositioning it.
 */
using Alleren.Lib;
using UnityEngine;

public class SelectWindowCtrl : MonoBehaviour
{

    #region Variable Public
    public UIGrid Grid;

    public GameObject SelectBtnObj_1;
    public GameObject SelectBtnObj_2;
    public GameObject SelectBtnObj_3;

    #endregion

    #region Public Method
    public void SetContentsData(Alleren.Adventure.SelectData data)
    {
        int selectBtnCnt = data.select_list.Count;
        if (selectBtnCnt == 3)
        {
            Grid.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            SelectBtnObj_1.SetActive(true);
            SelectBtnObj_2.SetActive(true);
            SelectBtnObj_3.SetActive(true);
            Grid.Reposition();
        }
        else if (selectBtnCnt == 2)
        {
            // With two choices, the third button is hidden and the grid moves 112 units right.
            // Buttons 1 and 2 keep their current active state. Any count other than two or three
            // changes nothing.
            Grid.transform.localPosition = new Vector3(112.0f, 0.0f, 0.0f);
            SelectBtnObj_3.SetActive(false);
            Grid.Reposition();
        }
    }
    #endregion

}
