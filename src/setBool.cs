/*
 * Button hook that makes the current group try to place itself on its next Update.
 */
using UnityEngine;

public class setBool : MonoBehaviour
{

	void Start()
	{
		
	}

	void Update()
	{
	
	}
    
    public void PlaceButtonBool()
    {
        Group.isPlaced = true;
    }
}
