/*
 * Destroys its own GameObject after it has existed for TimeLimit seconds, 30 by default, counted
 * in frame time.
 */
using UnityEngine;

public class LoadingCtr : MonoBehaviour
{
    private float ActiveTime;
    public float TimeLimit = 30.0f;

    void Start()
    {
        ActiveTime = 0.0f;
    }

    void Update()
    {
        if (ActiveTime < TimeLimit)
        {
            ActiveTime += Time.deltaTime;
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
