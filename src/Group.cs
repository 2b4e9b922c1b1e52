/*
 * Controls the piece the player is currently positioning. On creation it gives all its tiles one
 * kind in the repeating order job, house, park, dims them, and probes all four rotations against
 * the board for game over. Each frame it moves or rotates the piece from swipes, arrow keys or the
 * static flags set by UI buttons. On placement it scores neighbours, writes its tiles into
 * Grid.grid, asks the Spawner for the next piece and removes this component, so the tiles stay as
 * fixed scenery.
 */
using UnityEngine;

public class Group : MonoBehaviour
{
    
    public GameObject spawnObject;
    public Spawner spawner;
    public Sprite[] sprites;
    /// <summary>
    /// Shared across instances so that successive groups cycle through the three kinds; Start wraps
    /// it back to 0 once it passes 2.
    /// </summary>
    public static int kindIndex = 0;
    /// <summary>
    /// Seconds a direction key has been held, used by the key-repeat logic in Update.
    /// </summary>
    private float timer;
    private SpriteRenderer[] childRenderers;
    /// <summary>
    /// Screen point, in pixels, where the current swipe step began.
    /// </summary>
    private Vector2 firstTouch = new Vector2(0f,0f);
    /// <summary>
    /// Number of rotations found not to fit; Start resets it and Grid.GameOver increments it.
    /// </summary>
    public static int gameOverCount = 0;
    /// <summary>
    /// Set by a UI button; while it is true, Update tries to place the piece every frame.
    /// </summary>
    public static bool isPlaced;
    public static bool rotateOnce;

	void Start()
	{
        // Start runs before this piece's first Update, so clearing the shared flag here keeps a
        // request left over from the previous piece from placing this one at once.
        isPlaced = false;
        gameOverCount = 0;
        
        if (kindIndex > 2)
        {
            kindIndex = 0;
        }
        
        spawner = spawnObject.GetComponent<Spawner>();
        childRenderers = GetComponentsInChildren<SpriteRenderer>();
        foreach(SpriteRenderer r in childRenderers)
        {
            // Semi-transparent grey marks the piece as not yet placed; placement switches the
            // tiles to white.
            r.color = new Color(0.7f, 0.7f, 0.7f, 0.65f);
        }
        
        // All tiles of one group get the same name, which EndRound compares when scoring. Because
        // the upper bound is exclusive, jobs use sprite indices 1 to 2, houses 3 to 5 and parks 6
        // to 9, so sprites needs at least ten entries.
        foreach (Transform i in transform)
        {
            SpriteRenderer sprRender = i.GetComponent<SpriteRenderer>();
            
            if (kindIndex == 0)
            {
                i.name = "job";
                int randomInt = Random.Range(1, 3);
                sprRender.sprite = sprites[randomInt];
            }
            
            else if (kindIndex == 1)
            {
                i.name = "house";
                int randomInt = Random.Range(3, 6);
                sprRender.sprite = sprites[randomInt];
            }
            
            else if (kindIndex == 2)
            {
                i.name = "park";
                int randomInt = Random.Range(6, 10);
                sprRender.sprite = sprites[randomInt];
            }
            
        }
        kindIndex += 1;
        
        // Index 0 is the group's own transform, because GetComponentsInChildren includes the
        // object itself, so indices 1 to 4 are the tiles. Each pass turns the parent a quarter
        // clockwise and each tile back, so the offsets rotate while the tile sprites keep their
        // world rotation. After four passes the piece is back where it started.
        Transform[] allChildTransforms = GetComponentsInChildren<Transform>();
        for (int i = 0; i < 4; i += 1)
        {
            transform.Rotate(0, 0, -90);
            foreach (Transform j in transform)
            {
                j.transform.Rotate(0, 0, 90);
            }
            Grid.GameOver(allChildTransforms[1].position - transform.position, allChildTransforms[2].position - transform.position, allChildTransforms[3].position - transform.position, allChildTransforms[4].position - transform.position);
        }
        
	}
    
    /// <summary>
    /// Fails if any tile, snapped to its nearest cell, is off the board or on an occupied cell.
    /// </summary>
    bool IsValidGridPos()
    {
        foreach (Transform child in transform)
        {
            Vector2 v = Grid.RoundVec2(child.position);

            if (!Grid.InsideBorder(v))
            {
                return false;
            }
                
            if (Grid.grid[(int)v.x, (int)v.y] != null)
            {
                return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Records each tile in the cell it snaps to, so later pieces see those cells as occupied and
    /// EndRound can score against them.
    /// </summary>
    void UpdateGrid()
    {
        foreach (Transform child in transform)
        {
            Vector2 v = Grid.RoundVec2(child.position);
            Grid.grid[(int)v.x, (int)v.y] = child;
        }
    }
    
    /// <summary>
    /// Scores the four orthogonal neighbours of every tile through Grid.EndRound. A stored tile
    /// touching two of this piece's tiles counts twice.
    /// </summary>
    public void CheckNeighbour()
    {
        foreach (Transform i in transform)
        {
            Vector2 v = Grid.RoundVec2(i.position);
            Grid.EndRound((int)v.x + 1, (int)v.y, i);
            Grid.EndRound((int)v.x - 1, (int)v.y, i);
            Grid.EndRound((int)v.x, (int)v.y + 1, i);
            Grid.EndRound((int)v.x, (int)v.y - 1, i);
        }
    }

	void Update()
	{
        if (isPlaced)
        {
            PlaceGroup();
        }
        
        if (rotateOnce)
        {
            RotateChildren();
        }
        
        // Each 30-pixel drag along an axis moves the piece one cell and restarts measuring from
        // the current touch point. A 95-pixel drag to the right therefore moves about three cells.
        for (int i = 0; i < Input.touchCount; i += 1)
        {
            if (Input.GetTouch(i).phase == TouchPhase.Began)
            {
                firstTouch = Input.GetTouch(i).position ;         
            }
		    
		    if (Input.GetTouch(i).phase == TouchPhase.Moved)
            {
                if (Input.GetTouch(i).position.x > firstTouch.x + 30f)
                {
                    MoveRight();
                    firstTouch = Input.GetTouch(i).position;
                }
            }
            
            if (Input.GetTouch(i).phase == TouchPhase.Moved)
            {
                if (Input.GetTouch(i).position.x < firstTouch.x - 30f)
                {
                    MoveLeft();
                    firstTouch = Input.GetTouch(i).position;
                }
            }
            
            if (Input.GetTouch(i).phase == TouchPhase.Moved)
            {
                if (Input.GetTouch(i).position.y > firstTouch.y + 30f)
                {
                    MoveUp();
                    firstTouch = Input.GetTouch(i).position;
                }
            }
            
            if (Input.GetTouch(i).phase == TouchPhase.Moved)
            {
                if (Input.GetTouch(i).position.y < firstTouch.y - 30f)
                {
                    MoveDown();
                    firstTouch = Input.GetTouch(i).position;
                }
            }

		}

        
		// For a held key, GetKeyDown below makes the first step, and the timer must then pass 0.5
		// s before the next one. Resetting the timer to 0.25 makes further steps come every 0.25
		// s. Only one direction repeats at a time, and releasing all four keys clears the timer.
		if (Input.GetKey(KeyCode.LeftArrow))
		{
		    timer += Time.deltaTime;
		    if (timer > 0.5)
		    {
                transform.position += new Vector3(-1, 0, 0);
                timer = 0.25f;
		    }
		}
        
        else if (Input.GetKey(KeyCode.RightArrow))
        {
		    timer += Time.deltaTime;
		    if (timer > 0.5)
		    {
                transform.position += new Vector3(1, 0, 0);
                timer = 0.25f;
		    }
        }
        
        else if (Input.GetKey(KeyCode.UpArrow))
        {
		    timer += Time.deltaTime;
		    if (timer > 0.5)
		    {
                transform.position += new Vector3(0, 1, 0);
                timer = 0.25f;
		    }
        }
        
        else if (Input.GetKey(KeyCode.DownArrow))
        {
		    timer += Time.deltaTime;
		    if (timer > 0.5)
		    {
                transform.position += new Vector3(0, -1, 0);
                timer = 0.25f;
		    }
        }
        
        else
        {
            timer = 0;
        }
        

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            transform.position += new Vector3(-1, 0, 0);
        }

        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            transform.position += new Vector3(1, 0, 0);
        }
        
        else if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            transform.position += new Vector3(0, 1, 0);
        }

        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            transform.position += new Vector3(0, -1, 0);
        }
        
        
        // The Enter key takes the same placement path as PlaceGroup.
        if (Input.GetKeyDown(KeyCode.Return) && IsValidGridPos())
        {
            CheckNeighbour();
            UpdateGrid();
            spawner.SpawnNext();
            foreach(SpriteRenderer r in childRenderers)
            {
                r.color = Color.white;
            }
            // Removing only this component leaves the tiles in the scene and stops them reacting
            // to input.
            Destroy(gameObject.GetComponent<Group>());
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            
            // (x, y) becomes (y, -x), a quarter turn clockwise about the group's pivot; for
            // example, a tile at (1, 0) moves to (0, -1).
            foreach (Transform child in transform)
            {
                child.transform.localPosition = new Vector2(child.transform.localPosition.y, - child.transform.localPosition.x);
            }
        }
        
        if (Input.GetKeyDown(KeyCode.S))
        {
            // Pressing S resets the stored high score to zero.
            PlayerPrefs.SetInt("highScore", 0);
        }

    }
    
    public void MoveRight()
    {
        // Any move clears a pending placement request, so a piece that failed to place stops
        // retrying every frame.
        isPlaced = false;
        transform.position += new Vector3(1, 0, 0);           

        // Bounds are checked only when the pivot is right of column 5, and the piece steps back
        // one cell for each tile then found outside. Occupied cells are checked only on placement,
        // not here.
        if (transform.position.x > 5)
        {
            foreach (Transform child in transform)
            {
                Vector2 v = Grid.RoundVec2(child.position);

                if (!Grid.InsideBorder(v))
                {
                    transform.position += new Vector3(-1, 0, 0);
                }
            }

        }
    }
    
    public void MoveLeft()
    {
        isPlaced = false;
        transform.position += new Vector3(-1, 0, 0);

        // Same as MoveRight, mirrored: bounds are checked only when the pivot is left of column 5.
        if (transform.position.x < 5)
        {
            foreach (Transform child in transform)
            {
                Vector2 v = Grid.RoundVec2(child.position);

                if (!Grid.InsideBorder(v))
                {
                    transform.position += new Vector3(1, 0, 0);
                }
            }

        }
    }
    
    public void MoveUp()
    {
        isPlaced = false;
        transform.position += new Vector3(0, 1, 0);

        // Vertical moves use the same row-5 threshold, checking only on the side the piece moved
        // toward.
        if (transform.position.y > 5)
        {
            foreach (Transform child in transform)
            {
                Vector2 v = Grid.RoundVec2(child.position);

                if (!Grid.InsideBorder(v))
                {
                    transform.position += new Vector3(0, -1, 0);
                }
            }

        }
    }
    
    public void MoveDown()
    {
        isPlaced = false;
        transform.position += new Vector3(0, -1, 0);

        if (transform.position.y < 5)
        {
            foreach (Transform child in transform)
            {
                Vector2 v = Grid.RoundVec2(child.position);

                if (!Grid.InsideBorder(v))
                {
                    transform.position += new Vector3(0, 1, 0);
                }
            }

        }
    }
    
    /// <summary>
    /// Runs each frame while isPlaced is set; if the position is invalid nothing happens, and the
    /// next frame tries again.
    /// </summary>
    public void PlaceGroup()
    {
        if (IsValidGridPos())
        {
            CheckNeighbour();
            UpdateGrid();
            spawner.SpawnNext();
            foreach(SpriteRenderer r in childRenderers)
            {
                r.color = Color.white;
            }
            Destroy(gameObject.GetComponent<Group>());
        }
    }
    
    public void RotateChildren()
    {
        foreach (Transform child in transform)
        {
            child.transform.localPosition = new Vector2(child.transform.localPosition.y, - child.transform.localPosition.x);
        }
        // Clearing the flag makes one button press rotate the piece exactly once.
        rotateOnce = false;
    }
    
}
