/*
 * Defines the data that event polling hands to its listeners. RequestEvents builds an
 * EventUpdateEventArgs in NotifiyNewEvents and copies it in OnEventUpdate before any handler sees
 * it. RequestLevelInfos builds the EventLayer objects, and SetLayer uses them to give each event
 * its layer.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Forms;

namespace ZenteRen
{
	public class EventUpdateEventArgs : EventArgs
	{
		public int CommingFire { get; set; }
		public int GoingFire { get; set; }
		public int CommingOthers { get; set; }
		public int GoingOthers { get; set; }

		public IrasProject Project { get; set; }

		/// <summary>
		/// Filled with newly arrived lowest-layer events that pass the notification filter.
		/// </summary>
		public List<EventInfo> ListeDerNeuenFeuer { get; set; }
		/// <summary>
		/// Filled with newly arrived events from the other layers that have code feuer_rev on a
		/// DEV_GRPMELD device, whatever their notification state.
		/// </summary>
		public List<EventInfo> ListeDerNeuenRevFeuer { get; set; }

		/// <summary>
		/// Project is not set here and stays null unless the copy constructor copies it.
		/// </summary>
		public EventUpdateEventArgs(int _commingFire, int _goingFire, int _commingOthers, int _goingOthers, List<EventInfo>_ListeDerNeuenFeuer,List<EventInfo>_ListeDerNeuenRevFeuer)
		{
			CommingFire = _commingFire;
			GoingFire = _goingFire;
			CommingOthers = _commingOthers;
			GoingOthers = _goingOthers;
            ListeDerNeuenFeuer = _ListeDerNeuenFeuer;
            ListeDerNeuenRevFeuer = _ListeDerNeuenRevFeuer;
		}

		/// <summary>
		/// Copies the counts, the project and the list references; both instances share the same
		/// two lists.
		/// </summary>
		public EventUpdateEventArgs(EventUpdateEventArgs _args)
		{
			CommingFire = _args.CommingFire;
			GoingFire = _args.GoingFire;
			CommingOthers = _args.CommingOthers;
			GoingOthers = _args.GoingOthers;
            ListeDerNeuenFeuer = _args.ListeDerNeuenFeuer;
            ListeDerNeuenRevFeuer = _args.ListeDerNeuenRevFeuer;
            Project = _args.Project;
        }
	}

	public class EventLayer
	{
        public string Name { get; private set; }
		public int LayerId { get; private set; }
		/// <summary>
		/// Holds the event codes of this layer. SetLayer checks each event code against it, and if
		/// a code appears in several layers, the last match wins.
		/// </summary>
		public List<int> AssoCodes { get; private set; }

		public EventLayer(int index, string name,List<int>_assocodes)
		{
			LayerId = index;
			Name = name;
			AssoCodes = _assocodes;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	class LayerViewJumpEventArgs : EventArgs
	{
		public int JumpToLayer { get; private set; }

		public LayerViewJumpEventArgs(int jumpToLayer)
		{
			JumpToLayer = jumpToLayer;
		}
	}
}
