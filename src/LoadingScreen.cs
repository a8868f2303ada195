/*
 * Runs a single loading overlay. LoadScene activates it and fades in, then starts the async load.
 * Update polls the load, and when it is done, it fades out and deactivates the overlay.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingScreen : MonoBehaviour 
{
	[SerializeField]
	private FadeOutTransition _transition;
	[SerializeField]
	private float _fadeTime = .5f;
	[SerializeField]
	private GameObject _loadingObj;

	private AsyncOperation _operation;

	#region Singleton private init
	public static LoadingScreen Inst { get; private set; }

	void Awake()
	{
		// Later copies destroy themselves, so Inst keeps the first instance.
		if (Inst != null && Inst != this)
		{
			Destroy(gameObject);
			return;
		}
		Inst = this;

		gameObject.SetActive(false);
	}
	#endregion



	public void LoadScene(int aScene)
	{
		gameObject.SetActive(true);
		
		_transition.FadeIn(_fadeTime, () => {
			_operation = SceneManager.LoadSceneAsync(aScene); 
			_loadingObj.SetActive(true);
		});
	}

	void Update()
	{
		if (_operation != null && _operation.isDone) 
		{
			_loadingObj.SetActive(false);

			_transition.FadeOut (_fadeTime, () => {
				gameObject.SetActive(false);
			});

			// Clearing the operation makes the fade-out start only once.
			_operation = null;
		}
	}
}
