using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

using PlayWithYourPeas.Input;

namespace PlayWithYourPeas.UI
{
	/// <summary>
	/// Holds the screens read from the screens file and which of them are shown; the last one
	/// shown is on top and takes the input.
	/// </summary>
	public class Manager
	{
		private List<Screen> mScreens = new List<Screen>();
		private List<Screen> mShownScreens = new List<Screen>();

		public void Load()
		{
			FileStream fileStream = null;
			try
			{
				string path = Path.Combine(StorageContainer.TitleLocation, "Content/screens.xml");
				fileStream = File.Open(path, FileMode.Open, FileAccess.Read);
				XmlSerializer serializer = new XmlSerializer(typeof(Screen[]));
				mScreens.AddRange((Screen[])serializer.Deserialize(fileStream));
			}
			catch (Exception)
			{
			}
			finally
			{
				if (fileStream != null)
					fileStream.Close();
			}
		}

		public Screen FindScreen(string name)
		{
			foreach (Screen screen in mScreens)
			{
				if (String.Compare(screen.Name, name, true) == 0)
				{
					return screen;
				}
			}

			return null;
		}

		public void Show(string name)
		{
			Screen screen = FindScreen(name);
			if (screen != null)
			{
				Show(screen);
			}
		}

		public void Show(Screen screen)
		{
			if (!mShownScreens.Contains(screen))
			{
				mShownScreens.Add(screen);
				screen.OnShow();
			}
		}

		public void Hide(string name)
		{
			Screen screen = FindScreen(name);
			if (screen != null && mShownScreens.Remove(screen))
			{
				screen.OnHide();
			}
		}

		public bool IsShown(string name)
		{
			Screen screen = FindScreen(name);
			return screen != null && mShownScreens.Contains(screen);
		}

		/// <summary>
		/// The top screen gets each event relative to its position; what it doesn't handle, and
		/// every event while no screen is shown, comes back in bufferedEvents.
		/// </summary>
		public void Update(float elapsedSeconds, List<Event> events, out List<Event> bufferedEvents)
		{
			foreach (Screen screen in mShownScreens)
			{
				screen.Update(elapsedSeconds);
			}

			bufferedEvents = new List<Event>(events.Count);
			foreach (Event inputEvent in events)
			{
				// A click may hide the top screen, so the top is looked up for each event.
				Screen top = (mShownScreens.Count > 0) ? mShownScreens[mShownScreens.Count - 1] : null;
				if (top == null || !top.ProcessInput(inputEvent.Transform(top.Position)))
				{
					bufferedEvents.Add(inputEvent);
				}
			}
		}

		public void Display(SpriteBatch spriteBatch, PrimitiveBatch primitiveBatch, SpriteFont font)
		{
			foreach (Screen screen in mShownScreens)
			{
				screen.Display(spriteBatch, primitiveBatch, font);
			}
		}
	}
}
