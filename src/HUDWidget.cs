using Garmerel.Extension;
using Garmerel.Log;
using UnityEngine;

public abstract class HUDWidget : MonoBehaviour
{
	[HideInInspector]
	public HUDNode ParentNode;

    // 위젯을 그릴 때: 매 프레임 Update()에서 호출됨
	public abstract void Draw();
	// 이 위젯이 생성되었을 때: 위젯이 붙은 객체가 활성화될 때(SetActive(true))
	// 이 함수는 Awake() 함수에서 호출됨
	public abstract void Initialize();

	private void Awake()
	{
		DontDestroyOnLoad( gameObject );

		// Awake runs only once, on the first activation, so Initialize does not repeat on later
		// SetActive(true).
		Initialize();
	}

	private void Update()
	{
		Draw();
	}

	private void OnDestroy()
	{
		OnDismiss();
	}

	public virtual void OnDismiss() { return; }
}
