/*
 * Gives a spawned car a random tint from five colours and a random heading among four. It turns
 * the sprite to face that heading and removes the car three seconds later.
 */
using UnityEngine;

public class CarMovement : MonoBehaviour
{
    private Rigidbody2D rigid;
    private SpriteRenderer sprRender;
    public float speed = 2.0f;
    
    void Start()
    {
        rigid = GetComponent<Rigidbody2D>();
        sprRender = GetComponent<SpriteRenderer>();
        
        // Random.Range with int arguments excludes the upper bound, so 0 to 4 maps onto exactly
        // the five colours below.
        int colorChooser = Random.Range(0, 5);
        
        if (colorChooser == 0)
        {
            sprRender.color = Color.red;
        }
        
        else if (colorChooser == 1)
        {
            sprRender.color = Color.blue;
        }
        
        else if (colorChooser == 2)
        {
            sprRender.color = Color.yellow;
        }
        
        else if (colorChooser == 3)
        {
            sprRender.color = Color.green;
        }
        
        else if (colorChooser == 4)
        {
            sprRender.color = Color.cyan;
        }
        
        int directChooser = Random.Range(0, 4);
        
        // Each heading sets one fixed velocity, and speed is read only here, so later changes to
        // it do not affect a moving car. The up case has no rotation, so the unrotated sprite
        // faces up and the other angles turn it right, left or down.
        if (directChooser == 0)
        {
            rigid.velocity = Vector2.right * speed;
            transform.Rotate(0, 0, 270);
        }
        
        else if (directChooser == 1)
        {
            rigid.velocity = -Vector2.right * speed;
            transform.Rotate(0, 0, 90);
        }
    
        else if(directChooser == 2)
        {
            rigid.velocity = Vector2.up * speed;
        }
        
        else if(directChooser == 3)
        {
            rigid.velocity = -Vector2.up * speed;
            transform.Rotate(0, 0, 180);
        }
        
        Destroy(gameObject, 3.0f);
    }
}
