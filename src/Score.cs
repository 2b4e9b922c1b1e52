/*
 * Shows the current and stored best scores every frame and runs the end screen once Grid.gameOver
 * turns true. The score and the flag are static and keep their values across scene loads, so Start
 * resets them.
 */
using UnityEngine;
using UnityEngine.UI;

public class Score : MonoBehaviour
{
    public Text scoreText;
    public static int score = 0;
    public Text highScoreText;
    public Camera mainCam;
    public Button gameOverButton;
    public Text gameOverText;
    public Text restartText;
    public bool canRestart;
    public Button b3;
    public Button b4;
    public bool scrollText;

	void Start()
	{
        Grid.gameOver = false;
        score = 0;
	}

	void Update()
	{
        scoreText.text = score.ToString();
        highScoreText.text = PlayerPrefs.GetInt("highScore").ToString();
        
        if (Grid.gameOver)
        {
            EndGame();
        }
        
        if (scrollText)
        {
		    // The target is always 10 units above the current position, so the button keeps rising
		    // at about 50 units per second (10 × 5 × deltaTime per frame) with no stopping point.
		    gameOverButton.transform.position = Vector3.Lerp(gameOverButton.transform.position, new Vector3(gameOverButton.transform.position.x, gameOverButton.transform.position.y + 10, gameOverButton.transform.position.z), 5.0f * Time.deltaTime);
        }
        
	}
    
    /// <summary>
    /// Runs every frame after game over. The high score is saved on the first frame, so later
    /// frames no longer call Celebrate.
    /// </summary>
    public void EndGame()
    {
        canRestart = true;
        b3.gameObject.SetActive(false);
        b4.gameObject.SetActive(false);
        gameOverButton.gameObject.SetActive(true);
        restartText.text = "Restart";
        scrollText = true;
        
        if (score > PlayerPrefs.GetInt("highScore"))
        {
            Celebrate();
        }
    }
    
    public void Celebrate()
    {
        gameOverText.text = "NEW HIGH SCORE!!!";
        HighScore();
        
    }
    
    /// <summary>
    /// Before the game ends, a press shows the end screen; once canRestart is set, a press reloads
    /// the current scene.
    /// </summary>
    public void RestartLevel()
    {
        if (!canRestart)
        {
            EndGame();
        }
        
        else
        {
            Application.LoadLevel(Application.loadedLevel);
        }
    }
    
    public static void HighScore()
    {
        
        // Saves under the "highScore" PlayerPrefs key only when the score beats the stored value.
        if (score > PlayerPrefs.GetInt("highScore"))
        {
            PlayerPrefs.SetInt("highScore", score);
        }
    }

}
