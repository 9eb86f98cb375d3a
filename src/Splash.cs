/*
 * Holds the splash for about two seconds while scene 1 loads additively; the load starts after 0.2
 * seconds. Once loading is done it may start platform authentication, and it destroys itself on
 * the following frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour
{
    private AsyncOperation _loadOperation;
    private bool _done;
    private bool _deleted;
    private bool _loadingStarted;

    private float _timer;

    private bool _skipServiceConnection;

    void Start()
    {
        _skipServiceConnection = GameDataController.Exists(GameCenter.STORAGE_CONNECT);
    }

    void Update()
    {
        if (_deleted) return;
        _timer += Time.deltaTime;
        if (!_loadingStarted && _timer > 0.2f)
        {
            _loadingStarted = true;
            _loadOperation = SceneManager.LoadSceneAsync(1, LoadSceneMode.Additive);
        }
        if (_done)
        {
            Destroy(gameObject);
            _deleted = true;
        }
        // _timer > 2 is checked first, so isDone is never read before the load has started.
        if (_timer > 2.0f && _loadOperation.isDone)
        {
            _done = true;
            if (_skipServiceConnection || GameCenter.Instance == null || DeviceSettings.RunningOnTV)
            {
                _timer = 0f;
                return;
            }
            // On the first launch the flag is only recorded; authentication runs from the second
            // launch on.
            if (GameDataController.Exists("DroidFirst"))
            {
                GameCenter.Instance.Authenticate(true);
            }
            else
            {
                GameDataController.Save(1, "DroidFirst");
            }
            // Resetting the timer stops this block from running again on the frame the object is
            // destroyed.
            _timer = 0f;
        }
    }

}
