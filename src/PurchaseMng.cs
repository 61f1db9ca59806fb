/*
 * Keeps the first PurchaseMng alive across scene loads and destroys the GameObjects of any later
 * copies.
 */
using UnityEngine;

public class PurchaseMng : MonoBehaviour {
	
	public static PurchaseMng instance;

	void Awake()
	{
		if (instance != null)
		{
			Destroy(gameObject);
		}
		else if (instance == null)
		{
			instance = this;
		}
		DontDestroyOnLoad(gameObject);
	}
}
