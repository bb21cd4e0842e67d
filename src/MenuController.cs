/*
 * Loads the scene named Game whenever LoginClick is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuController : MonoBehaviour
{
    public void LoginClick()
    {
        SceneManager.LoadScene("Game");
    }
}
