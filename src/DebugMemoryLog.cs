/*
 * Reads the Mono heap and total memory figures from the Unity profiler every frame and writes them
 * into two Text labels. Mono figures are shown in KB and total figures in MB, each with a
 * used-of-reserved percentage. Start keeps the parent object alive across scene loads, so the
 * readout stays on screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugMemoryLog : MonoBehaviour 
{
	public Text Mono;
	public Text Total;

	//BYTE
	long MonoUsed   = 0;
	long MonoSize   = 0;
	long TotalUsed  = 0;
	long TotalSize  = 0;

	//KB
	float MonoUsedCnt   = 0f;
	float MonoSizeCnt   = 0f;
	float MonoPercent   = 0f;

	//MB
	float TotalUsedCnt  = 0f;
	float TotalSizeCnt  = 0f;
	float TotalPercent  = 0f;

    void Start()
    {
        // Marks the parent rather than this object, so the labels under it survive too; this needs
        // the component to have a parent transform.
        GameObject.DontDestroyOnLoad( gameObject.transform.parent.gameObject );
    }

    void Update () 
	{
		MonoUsed    = UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong();
        MonoSize    = UnityEngine.Profiling.Profiler.GetMonoHeapSizeLong();
		TotalUsed   = UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong();
		TotalSize   = UnityEngine.Profiling.Profiler.GetTotalReservedMemoryLong();

		// Long-by-int division truncates before the float store, so 1,500 bytes shows as 1 KB.
		MonoUsedCnt     = MonoUsed  / 1024;
		MonoSizeCnt     = MonoSize  / 1024;
		// The multiply by 100f makes this float division, and Ceil rounds up, so a 40.2% ratio
		// shows as 41.
		MonoPercent     = Mathf.Ceil( 100f * MonoUsed / MonoSize );

		Mono.text       = "Mono: " + MonoUsedCnt + "/" + MonoSizeCnt + "KB(" + MonoPercent + "%)";
		
		// Divided as floats, so Ceil rounds up: 2,000,000 bytes shows as 2 MB.
		TotalUsedCnt    = Mathf.Ceil(TotalUsed  / 1024f / 1024f); 
		TotalSizeCnt    = Mathf.Ceil(TotalSize  / 1024f / 1024f);
		TotalPercent    = Mathf.Ceil( 100f * TotalUsed / TotalSize );
		Total.text      = "Total: " + TotalUsedCnt + "/" + TotalSizeCnt + "MB(" + TotalPercent + "%)";
	}
}
