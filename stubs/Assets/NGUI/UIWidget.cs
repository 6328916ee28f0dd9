// Stand-in for NGUI: UIWidget, UILabel, UISprite. Widgets hold their colour, alpha, size and text; nothing is drawn.
using UnityEngine;

public partial class UIWidget : MonoBehaviour
{
	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;

	public Color color { get { return mColor; } set { mColor = value; } }
	public float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public int width { get { return mWidth; } set { mWidth = value; } }
	public int height { get { return mHeight; } set { mHeight = value; } }

	public GameObject cachedGameObject { get { return gameObject; } }
	public Transform cachedTransform { get { return transform; } }

	/// <summary>
	/// The UIRoot above this widget (or on it), or null.
	/// </summary>
	public UIRoot root {
		get {
			for (Transform t = transform; t != null; t = t.parent) {
				UIRoot r = t.GetComponent<UIRoot>();
				if (r != null) return r;
			}
			return null;
		}
	}

	/// <summary>
	/// Bounds in the widget's own space; the pivot is the centre.
	/// </summary>
	public Bounds CalculateBounds ()
	{
		return new Bounds(Vector3.zero, new Vector3(mWidth, mHeight, 0f));
	}
}

public partial class UILabel : UIWidget
{
	[SerializeField] string mText = "";

	public string text { get { return mText; } set { mText = value ?? ""; } }
}

public partial class UISprite : UIWidget
{
}
