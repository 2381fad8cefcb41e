using System;

namespace Zallenia.Balloons
{
	/// <summary>
	/// A clickable answer in a balloon; Id keys it in its BalloonTag
	/// </summary>
	public class Link
	{
		public int Id { get; private set; }
		public string Text { get; private set; }
		public event Action OnClick;

		public Link(int id, string text)
		{
			Id = id;
			Text = text;
		}

		public void Click()
		{
			if (OnClick != null)
				OnClick();
		}
	}
}
