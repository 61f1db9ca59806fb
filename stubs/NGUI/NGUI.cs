// Stand-in for the NGUI widgets the game uses. They hold state only (text, colour, size, alpha,
// mainTexture, fillAmount, isEnabled, slider value); nothing is drawn. UIGrid.Reposition lays out
// the active children by cell size; TweenAlpha reaches its end value at its next update and then
// calls its finish callbacks.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIRect : MonoBehaviour
{
	public class AnchorPoint
	{
		public int absolute;
	}

	public AnchorPoint leftAnchor { get; } = new AnchorPoint();

	public AnchorPoint rightAnchor { get; } = new AnchorPoint();

	public AnchorPoint bottomAnchor { get; } = new AnchorPoint();

	/// <summary>
	/// In this stub, alpha is a field of its own, so setting it leaves color.a unchanged. This is
	/// unlike NGUI's widgets, whose alpha is the alpha of their color.
	/// </summary>
	public float alpha
	{
		get { return m_fAlpha; }
		set { m_fAlpha = Mathf.Clamp01(value); }
	}

	float m_fAlpha = 1f;
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

	public Color color { get; set; } = Color.white;

	public int width { get; set; } = 100;

	public int height { get; set; } = 100;

	public AspectRatioSource keepAspectRatio { get; set; }

	public void SetRect(float x, float y, float width, float height)
	{
		transform.localPosition = new Vector3(x + width / 2, y + height / 2);
		this.width = (int)width;
		this.height = (int)height;
	}
}

public class UILabel : UIWidget
{
	public string text { get; set; } = string.Empty;

	public int fontSize { get; set; } = 30;

	public Vector2 effectDistance { get; set; }

	/// <summary>An estimate: 20 units a character, 30 a line.</summary>
	public Vector2 printedSize
	{
		get
		{
			string[] lines = (text ?? string.Empty).Split('\n');
			return new Vector2(lines.Max(l => l.Length) * 20, lines.Length * 30);
		}
	}
}

public class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }

	public Type type { get; set; }

	public float fillAmount
	{
		get { return m_fFill; }
		set { m_fFill = Mathf.Clamp01(value); }
	}

	float m_fFill = 1f;
}

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }

	public bool fixedAspect { get; set; }
}

public class UIButton : MonoBehaviour
{
	/// <summary>
	/// Only a flag in this stub, unlike NGUI, where isEnabled reads and sets the button's collider
	/// and switches the button's visual state.
	/// </summary>
	public bool isEnabled { get; set; } = true;
}

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;

	/// <summary>Lays the active children out in one row, cellWidth apart.</summary>
	public void Reposition()
	{
		int i = 0;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf) { continue; }
			child.localPosition = new Vector3(i * cellWidth, 0);
			i++;
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	public UIWidget.Pivot contentPivot { get; set; }

	/// <summary>
	/// Does nothing in this stub, unlike NGUI, which moves the scroll view's content back to its
	/// starting position.
	/// </summary>
	public void ResetPosition() { }
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView { get; set; }
}

public class UIPanel : UIRect
{
	public Vector4 baseClipRegion { get; set; }

	public Vector2 GetViewSize() { return new Vector2(baseClipRegion.z, baseClipRegion.w); }
}

public class UIRoot : MonoBehaviour
{
	public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }

	public Scaling scalingStyle { get; set; }

	public int manualHeight { get; set; } = 1334;

	public int minimumHeight { get; set; } = 320;

	public int maximumHeight { get; set; } = 1536;
}

public class UISlider : MonoBehaviour
{
	public float value
	{
		get { return m_fValue; }
		set { m_fValue = Mathf.Clamp01(value); }
	}

	float m_fValue = 1f;
}

/// <summary>A call of a method on a component, set in the inspector (here: by the host).</summary>
public class EventDelegate
{
	readonly MonoBehaviour m_pTarget;
	readonly string m_pMethod;

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		m_pTarget = target;
		m_pMethod = methodName;
	}

	public void Execute()
	{
		m_pTarget.GetType().GetMethod(m_pMethod, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Invoke(m_pTarget, null);
	}
}

public class TweenAlpha : MonoBehaviour
{
	public float from;
	public float to = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	bool m_bPlaying;
	bool m_bForward;

	public void Play(bool forward)
	{
		m_bPlaying = true;
		m_bForward = forward;
	}

	void Update()
	{
		if (!m_bPlaying) { return; }
		m_bPlaying = false;
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) { w.alpha = m_bForward ? to : from; }
		foreach (EventDelegate d in onFinished.ToList()) { d.Execute(); }
	}
}
