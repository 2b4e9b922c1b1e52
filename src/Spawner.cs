/*
 * Creates a random group prefab at this object's position, once at start and again each time a
 * piece is placed.
 */
using UnityEngine;

public class Spawner : MonoBehaviour
{
    public GameObject[] groups;
    public int spawnType;
    
	void Start()
	{
        spawnType = 0;
        SpawnNext();
	}

	public void SpawnNext()
	{
	    spawnType = Random.Range(0, groups.Length);

	    Instantiate(groups[spawnType], transform.position, Quaternion.identity);
	}
}
