// Stand-in for Unity's immediate-mode GUI (not Unity): nothing is drawn, labels are kept in
// StandIn.Labels so they can be read.
namespace UnityEngine
{
	public class Texture2D : Object
	{
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public int fontSize;
	}

	public static class GUI
	{
		public static Color color = Color.white;
	}

	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect)
		{
		}

		public static void EndArea()
		{
		}

		public static void Label(string text, GUIStyle style)
		{
			StandIn.Labels.Add(text);
		}
	}
}
