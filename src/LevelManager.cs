/*
 * Scene-switching and quit actions, each taking at most one string argument.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class LevelManager : MonoBehaviour
{
    public void LoadLevel(string Name)
    {
        SceneManager.LoadScene(Name, LoadSceneMode.Single);
    }

    /// <summary>
    /// Expects "Scene_N". For example, "Arena_2" stores 2 as PlayerNum and loads Arena. int.Parse
    /// throws if the second part is missing or not a number.
    /// </summary>
    public void LoadLevelWithPlayers(string data)
    {
        var values = data.Split('_');
        var sceneName = values[0];
        int playerNum = int.Parse(values[1]);

        PlayerPrefs.SetInt("PlayerNum", playerNum);
        SceneManager.LoadScene(sceneName, LoadSceneMode.Single);

    }

    public void QuitRequest()
    {
        Application.Quit();
    }
}
