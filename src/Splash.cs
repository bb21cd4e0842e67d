/*
 * Unity runs this IEnumerator Start as a coroutine. It waits _splashTime seconds (3 by default,
 * editable in the Inspector) and then loads build index 1 asynchronously.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour
{
    [SerializeField]
    private float _splashTime = 3f;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(_splashTime);

        SceneManager.LoadSceneAsync(1);
    }
}
