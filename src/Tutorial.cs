/*
 * Loads the "Game" scene as soon as any key or button is pressed.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour
{

	void Start()
	{
		
	}

	void Update()
	{
	    if (Input.anyKeyDown)
	    {
	       Application.LoadLevel("Game");
	    }
	}
}
