/*
 * Runs the round. It counts timeLimit down each frame and ends the game when time reaches zero or
 * the StageController's durability bar is empty. It then fades in the game-over screen. Update
 * only raises the gameOver flag and broadcasts the remaining time. LateUpdate turns the flag into
 * a single FadeAway coroutine by clearing gameActive, which also stops the countdown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(StageController))]
public class GameController : MonoBehaviour
{
    [Header("Game Over")]
    public float timeLimit = 180f;

    public float GameOverFadeOutTime = 5f;
    public GameObject GameOverScreen;

    private StageController stageController;

    private bool gameOver;
    private bool gameActive;

    private CanvasGroup gameOverScreenCanvas;

    private void Awake()
    {
        stageController = GetComponent<StageController>();

        gameOverScreenCanvas = GameOverScreen.GetComponent<CanvasGroup>();
        gameOverScreenCanvas.alpha = 0f;
    }

    private void Start()
    {
        gameOverScreenCanvas.alpha = 0f;

        gameOver = false;
        gameActive = true;
    }

    private void Update()
    {
        if (gameActive)
        {
            // This check runs before the decrement, so the game ends on the frame after the timer
            // has been clamped to 0.
            if (timeLimit <= 0)
            {
                gameOver = true;
            }

            // Clamped so listeners never see negative time. For example, 0.01 left with a
            // deltaTime of 0.016 gives 0.
            timeLimit = (timeLimit - Time.deltaTime <= 0) ? 0 : timeLimit - Time.deltaTime;

            if (stageController.DurabilityBar <= 0)
            {
                gameOver = true;
            }

            Singleton<EventDispatcher>.instance.DispatchStageTimer(timeLimit);
        }
    }

    private void LateUpdate()
    {
        if (gameOver && gameActive)
        {
            gameActive = false;
            StartCoroutine(FadeAway());
        }
    }

    public void Restart()
    {
        gameOverScreenCanvas.alpha = 0f;
        SceneManager.LoadScene("Start", LoadSceneMode.Single);
    }

    private IEnumerator FadeAway()
    {
        for (float t = 0.01f; t < GameOverFadeOutTime; t += Time.deltaTime)
        {
            // Alpha rises linearly over GameOverFadeOutTime; with 5 s, t = 2.5 gives 0.5. The
            // assignment after the loop ensures full opacity when the loop stops just short of 1.
            gameOverScreenCanvas.alpha = Mathf.Lerp(0f, 1f, Mathf.Min(1, t / GameOverFadeOutTime));
            yield return null;
        }
        gameOverScreenCanvas.alpha = 1f;
    }
}
