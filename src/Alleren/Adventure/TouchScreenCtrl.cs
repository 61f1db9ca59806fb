/*
 * Records whether the object is pressed and calls TouchScreen on each NGUI OnPress, both press and
 * release.
 */
using System;
using UnityEngine;

namespace Alleren.Adventure
{
    public class TouchScreenCtrl : MonoBehaviour
    {

        public Action TouchScreen;
        public bool IsTouch = false;

        void OnPress(bool isPress)
        {
            IsTouch = isPress;
            if (TouchScreen != null)
            {
                TouchScreen();
                Debug.Log("タッチ判定(謎)");
            }
        }

    }
}
