/*
 * Models operator commands: a Bedienung pairs a Command value with a ZustandsBereich that names
 * the objects it acts on. SchalterBedienung and EinAusBedienung override Befehl so that reading it
 * yields one of two commands, either alternating on each read or chosen by a predicate on an
 * event. ToggleCommand alternates between two whole Bedienung objects in the same way.
 */
using System;

namespace ZenteRen.Api
{
	public class Bedienung
	{
		public Bedienung()
		{
			// Every instance starts with a default range, so subclass constructors can assign
			// Bereich.From and To directly.
			Bereich = new ZustandsBereich();
		}

		public enum Command
		{
			BEF_ABSCHALTEN = 1,
			BEF_EINSCHALTEN = 2,
			BEF_ZENTRALE_RUECKSETZEN = 3,
			BEF_ZENTRALENSUMMER_AUS = 4,
			BEF_AKUSTIK_STUMM = 5,
			BEF_AKUSTIK_LAUT = 6,
			BEF_VERZOEGERT_AKTIV = 7,
			BEF_VERZOEGERT_INAKTIV = 8,
			BEF_ERKUNDEN_START = 9,
			BEF_REVISION_EIN = 10,
			BEF_REVISION_AUS = 11,
			BEF_TESTBETRIEB_EIN = 12,
			BEF_TESTBETRIEB_AUS = 13,
			BEF_FBF_AKUSTIK_AB = 14,
			BEF_FBF_AKUSTIK_EIN = 15,
			BEF_FBF_UE_AB = 16,
			BEF_FBF_UE_EIN = 17,
			BEF_FBF_BFS_AB = 18,
			BEF_FBF_BFS_EIN = 19,
			BEF_FBF_UE_PRUEFEN = 20,
			BEF_FBF_BMZ_RUECKSETZEN = 21,
			BEF_IFAMSUMMER_AUS = 22,
			BEF_MAXVALUE = 0xffff
		}

		public virtual Command Befehl	{ get; set; }

		public virtual ZustandsBereich Bereich	{ get; set; }

		public object Clone()
		{
			// MemberwiseClone copies every field of the runtime type, including a subclass's
			// commands and toggle state.
			Bedienung clone = (Bedienung)MemberwiseClone();
			// Bereich is replaced by its own clone, so range edits on the copy leave the source
			// untouched.
			clone.Bereich = (ZustandsBereich) Bereich.Clone();
			return clone;
		}
	}


	public class SchalterBedienung: Bedienung
	{
		public SchalterBedienung(Command befehl1, Command befehl2, EreignisObject objekt)
		{
			_befehl1 = befehl1;
			_befehl2 = befehl2;
			Bereich.From = objekt;
			Bereich.To = objekt;
		}

		/// <summary>
		/// Each read flips _state before choosing, so the first read returns _befehl1, the second
		/// _befehl2, the third _befehl1 again; merely reading changes the next result.
		/// </summary>
		public override Bedienung.Command Befehl
		{
			get
			{
				_state = !_state;
				if (_state == false)
					return _befehl2;
				else
					return _befehl1;
			}
		}

		private bool _state;
		private Command _befehl1;
		private Command _befehl2;
	}


	public class EinAusBedienung: Bedienung
	{
		public EinAusBedienung(Command einBefehl, Command ausBefehl, Ereignis ereignis, Predicate<Ereignis> objektIstAusPredicate)
		{
			_einBefehl = einBefehl;
			_ausBefehl = ausBefehl;
			_ereignis = ereignis;
			_objektIstAusPredicate = objektIstAusPredicate;

			Bereich.From = ereignis.Objekt;
			Bereich.To = ereignis.Objekt;
		}

		/// <summary>
		/// The predicate runs on every read against the stored Ereignis, so the command follows
		/// that event's state at read time: true gives _einBefehl, false gives _ausBefehl.
		/// </summary>
		public override Bedienung.Command Befehl
		{
			get
			{
				if (_objektIstAusPredicate(_ereignis))
					return _einBefehl;
				else
					return _ausBefehl;
			}
		}

		private Predicate<Ereignis> _objektIstAusPredicate;
		private Command _einBefehl;
		private Command _ausBefehl;
		private Ereignis _ereignis;
	}

	public class ToggleCommand
		{
		public ToggleCommand(Bedienung bedienung1, Bedienung bedienung2)
		{
			_bedienung1 = bedienung1;
			_bedienung2 = bedienung2;
			_state = false;
		}

		/// <summary>
		/// Toggles on each read like SchalterBedienung.Befehl: the first read returns Bedienung1,
		/// the next Bedienung2.
		/// </summary>
		public Bedienung NextCommand
		{
			get
			{
				_state = !_state;
				if (_state == false)
					return _bedienung2;
				else
					return _bedienung1;
			}
		}

		public Bedienung Bedienung1
		{
			get
			{
				return(_bedienung1);
			}
			set
			{
				_bedienung1 = value;
			}
		}

		public Bedienung Bedienung2
		{
			get
			{
				return(_bedienung2);
			}
			set
			{
				_bedienung2 = value;
			}
		}

		public object Clone()
		{
			// _state is copied too, so the clone continues the alternation from where the source
			// stood.
			ToggleCommand clone = (ToggleCommand)MemberwiseClone();
			clone._bedienung1 = (Bedienung) _bedienung1.Clone();
			clone._bedienung2 = (Bedienung) _bedienung2.Clone();
			return clone;
		}

		private bool _state;
		private Bedienung _bedienung1;
		private Bedienung _bedienung2;
	}
}
