/*
 * Turns a ground tile into a road once a placed piece occupies its cell, then occasionally spawns
 * cars on it. Update watches the shared isPlaced flag, RoadSprite scans Grid.grid, and SpawnCar
 * runs on a one-second timer.
 */
using UnityEngine;

public class Roads : MonoBehaviour
{
    public Sprite roadSprite;
    private SpriteRenderer sprRender;
    public Transform car;
    private float timer;
    [HideInInspector]
    public Vector2 carPos;

	void Start()
	{
        sprRender = GetComponent<SpriteRenderer>();
        
        // First call comes after 3 s, then one every second; Invoke finds the method by this exact
        // string name.
        InvokeRepeating("SpawnCar", 3f, 1f);
	}

	void Update()
	{
	    if (Group.isPlaced)
	    {
            // The half-second delay lets the scan run after the placed piece has been written into
            // Grid.grid; it is queued again on every frame the flag stays true.
            Invoke("RoadSprite", 0.5f);
	    }
	}
	
	public void RoadSprite()
	{
	    Vector3 pos = transform.position;
        
        foreach (Transform i in Grid.grid)
        {
            // Uses exact position equality, so only a tile sitting precisely on this road's
            // position matches.
            if (i != null && i.position == pos)
            {
                sprRender.sprite = roadSprite;
                sprRender.sortingOrder = -3;
            }
        }
	}
	
	public void SpawnCar()
	{
	    // Cars appear only after the sprite has become the road sprite, and then with a 1 in 15
	    // chance per call.
	    if (sprRender.sprite == roadSprite)
	    {
            int randomInt = Random.Range(0, 15);
                
            if (randomInt == 0)
            {
                int randomPos = Random.Range(0, 3);
                
                if (randomPos == 0)
                {
                   // Three corner offsets of 0.4; for a road at (2, 3), choice 1 gives (1.6, 3.4).
                   carPos = new Vector2(transform.position.x + 0.4f, transform.position.y + 0.4f); 
                }
                
                if (randomPos == 1)
                {
                   carPos = new Vector2(transform.position.x - 0.4f, transform.position.y + 0.4f); 
                }
                
                if (randomPos == 2)
                {
                   carPos = new Vector2(transform.position.x - 0.4f, transform.position.y - 0.4f); 
                }

                Instantiate(car, carPos, Quaternion.identity);
            }
	        
	    }
	}

}
