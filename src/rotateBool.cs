/*
 * Button hook that makes the current group rotate once on its next Update.
 */
using UnityEngine;

public class rotateBool : MonoBehaviour
{

	void Start()
	{
		
	}

	void Update()
	{
	
	}
    
    public void RotateBoolOnce()
    {
        Group.rotateOnce = true;
    }
}
