/*
 * Scene-wide singleton that holds the drift score and corner count and shows them in UI text. On
 * game over it stops the camera chase, swaps the windows, saves a high score to PlayerPrefs and
 * calls ShowInterstitial on every second game over. Restart and ExitToMainMenu reload scenes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour {

	public static GameManager instance = null;

	public ChaseCamera cam;
	public GameObject crashEffect;

	private float driftScore;
	private int corners;

	[Header("UI")]
	public Text driftScoreText;
	public Text cornersPassedText;
	public GameObject gameWindow;
	public GameObject gameOverWindow;
	public Text highscoreText;
	public GameObject newBestText;

	void Awake () 
	{
		// Set in Awake so that CarController can reach it from its own Start.
		instance = this;
		if (cam == null)  Debug.Log ("Please attach ChaseCamera to GameManager");
		if (crashEffect == null)  Debug.Log ("Crash Effect particle is not assigned to GameManager");

		// Adding zero only refreshes the score label.
		AddDriftScore (0);
		corners = 0;
	}

	public float DriftScore
	{
		get { return driftScore; }
	}

	public void AddDriftScore (float score)
	{
		driftScore += score;
		driftScoreText.text = driftScore.ToString ("F0");
	}

	public int GetCorners
	{
		get { return corners; }
	}

	public void CornerPassed()
	{
		corners++;
		cornersPassedText.text = corners.ToString ();
	}

	public void Restart()
	{
		driftScore = 0;
		SceneManager.LoadScene (SceneManager.GetActiveScene().name);
	}

	/// <summary>
	/// Static, so it survives scene reloads; with the even check, game overs 1, 3, 5 and so on call
	/// ShowInterstitial.
	/// </summary>
	static int adsTotal;

	public void GameOver()
	{
		cam.chase = false;
		cam.Shake (1, 0.6f);

		gameWindow.SetActive (false);
		gameOverWindow.SetActive (true);

		SaveHighscore ();


		if (adsTotal % 2 == 0)
		{
			ZYADManager.instance.ShowInterstitial ();
		}

		adsTotal++;
	}

	void SaveHighscore  ()
	{
		// A missing key reads as 0, so any positive first score is a new best.
		float highscore = PlayerPrefs.GetFloat ("DriftScore");
		if (driftScore > highscore)
		{
			PlayerPrefs.SetFloat ("DriftScore", driftScore);
			PlayerPrefs.SetInt ("CornersPassed", corners);
			newBestText.SetActive (true);
		}

		// Shows this run's score, not the stored best.
		highscoreText.text = driftScore.ToString ("F0");
	}

	public void ExitToMainMenu	()
	{
		SceneManager.LoadScene (1);
	}



}
