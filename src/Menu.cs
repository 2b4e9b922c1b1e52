/*
 * Empty component with no start-up or per-frame behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class Menu : MonoBehaviour
{

	void Start()
	{
		
	}

	void Update()
	{
	
	}
}
