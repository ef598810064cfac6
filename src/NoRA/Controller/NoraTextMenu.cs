/*
 * Builds a user menu tree of TextMenuItem nodes for switching, testing and fire-control
 * operations, and turns each chosen entry into a command sent through the DisplayController. The
 * tree's shape is fixed at construction from flags on the model, while the group and detector
 * lists are filled only when their entry runs, from the model's AlleObjekte at that moment. An
 * entry either opens a number input on the DisplayMachine, whose callback sends the command, or
 * rebuilds a submenu whose items carry a GruppeMelder or NoraObjekt in their Tag for the later
 * switch call. After a command is sent, several paths call ButtonLeft on the display machine.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using NoRA.Model;
using Command = ZenteRen.Api.Bedienung.Command;
using ZenteRen.Api;
using ZenteRen;

namespace NoRA.Controller
{
	public class NoraTextMenu
	{
		#region Private member

		/// <summary>
		/// Root of the tree; set in BuildMenu and open to outside replacement through MainMenu.
		/// </summary>
		private TextMenuItem _mainMenu;
		/// <summary>
		/// Receives every command this menu issues, through SendBedienung or DirektSchaltBefehl.
		/// </summary>
		private DisplayController _controller;
		/// <summary>
		/// Shows the input dialogs and receives the ButtonSelect and ButtonLeft calls made after
		/// lists are built or commands sent.
		/// </summary>
		private DisplayMachine _displayMachine;
		/// <summary>
		/// Supplies the permission flags read in BuildMenu and AlleObjekte, from which the group
		/// and detector lists are built.
		/// </summary>
		private INotifierBmzModel _model;

		#endregion

		#region Lifecycle

		public NoraTextMenu(DisplayController controller, DisplayMachine displayMachine, INotifierBmzModel model)
		{
			_displayMachine = displayMachine;
			_controller = controller;
			_model = model;

			// The menu is built only here, so later changes to the model flags don't change the
			// tree of this instance.
			BuildMenu();
		}

		#endregion

		#region Public member

		/// <summary>
		/// Setting this replaces the tree built at construction; nothing in this class rebuilds it
		/// afterwards.
		/// </summary>
		public TextMenuItem MainMenu
		{
			get { return _mainMenu; }
			set { _mainMenu = value; }
		}

		#endregion

		#region Private member

		/// <summary>
		/// Builds the fixed part of the tree. The three top entries are created by name and then
		/// looked up again with SubItem, so those names must match. SammelTest adds a third test
		/// entry, "Tests Beenden", and NORASingleDetectorSupport adds the "Einzel-Element" entry to
		/// both switch submenus.
		/// </summary>
		private void BuildMenu()
		{
			_mainMenu = new TextMenuItem("Benutzer-Menü");

			if (_model.BedienungMoeglich)
			{
				TextMenuItem.BuildMenu(_mainMenu, "Test", "Abschaltung", "Einschaltung");

				if (_model.SammelTest)
				{
					TextMenuItem.BuildMenu(_mainMenu.SubItem("Test"),
											new TextMenuItem("Gruppentest", GruppenAuflistenTest),
											new TextMenuItem("Ausgangtest / Akustiktest", InputAusgangTesten),
											new TextMenuItem("Tests Beenden", TestsBeenden));
				}
				else
				{
					TextMenuItem.BuildMenu(_mainMenu.SubItem("Test"),
											new TextMenuItem("Gruppentest", GruppenAuflistenTest),
											new TextMenuItem("Ausgangtest / Akustiktest", InputAusgangTesten));
				}

				if (_model.NORASingleDetectorSupport)
				{
					TextMenuItem.BuildMenu(_mainMenu.SubItem("Abschaltung"),
											new TextMenuItem("Gruppeneingänge", GruppenAuflistenAus),
											new TextMenuItem("Gruppenausgänge", InputAusgangAbschalten),
											new TextMenuItem("Einzel-Element", GruppenUndMelderAuflistenAus),
											new TextMenuItem("Brandfallsteuerungen", BfstAbschalten));

					TextMenuItem.BuildMenu(_mainMenu.SubItem("Einschaltung"),
											new TextMenuItem("Gruppeneingänge", GruppenAuflistenEin),
											new TextMenuItem("Gruppenausgänge", InputAusgangEinschalten),
											new TextMenuItem("Einzel-Element", GruppenUndMelderAuflistenEin),
											new TextMenuItem("Brandfallsteuerungen", BfstEinschalten));

				}
				else
				{
					TextMenuItem.BuildMenu(_mainMenu.SubItem("Abschaltung"),
											new TextMenuItem("Gruppeneingänge", GruppenAuflistenAus),
											new TextMenuItem("Gruppenausgänge", InputAusgangAbschalten),
											new TextMenuItem("Brandfallsteuerungen", BfstAbschalten));

					TextMenuItem.BuildMenu(_mainMenu.SubItem("Einschaltung"),
											new TextMenuItem("Gruppeneingänge", GruppenAuflistenEin),
											new TextMenuItem("Gruppenausgänge", InputAusgangEinschalten),
											new TextMenuItem("Brandfallsteuerungen", BfstEinschalten));
				}
			}
			else
			{
				// Without BedienungMoeglich the root holds only this one entry, which carries no
				// command.
				TextMenuItem.BuildMenu(_mainMenu, "Es sind keine Bedienungen erlaubt.");
			}
		}

		/// <summary>
		/// The shorter overloads fill in empty start values and, where none is given, a null rework
		/// action.
		/// </summary>
		private void EnterInput(string title, string text1, string text2, Command befehl, DeviceType typ)
		{
			EnterInput(title, text1, text2, befehl, typ, "", "", null);
		}

		private void EnterInputFromTo(string title, string text1, string text2, Command befehl, DeviceType typ)
		{
			EnterInputFromTo(title, text1, text2, befehl, typ, "", "", null);
		}

		private void EnterInput(string title, string text1, string text2, Command befehl, DeviceType typ, Action reworkAction)
		{
			EnterInput(title, text1, text2, befehl, typ, "", "", reworkAction);
		}

		private void EnterInputFromTo(string title, string text1, string text2, Command befehl, DeviceType typ, Action reworkAction)
		{
			EnterInput(title, text1, text2, befehl, typ, "", "", reworkAction);
		}

		/// <summary>
		/// Opens a two-value input prefilled with value1 and value2. When the user confirms, the
		/// callback logs the entry and sends the command for one element addressed by parent and
		/// child, with 0 as the first EreignisObject field.
		/// </summary>
		private void EnterInput(string title, string text1, string text2, Command befehl, DeviceType typ, string value1, string value2, Action reworkAction)
		{
			_displayMachine.EnterInput(title, text1, text2, value1, value2, async (parent, child) =>
			{
                Log.Write(LogCategory.Menu, title + " " + text1 + " " + parent + ", " + text2 + " " + child);
				// typ comes from the caller: DEV_RSK_SUMMER for group inputs, DEV_SIREN for
				// outputs and DEV_GRUPPE for ending tests.
				await _controller.SendBedienung(befehl, new EreignisObject(0, parent, child, typ), null);
			}, reworkAction);
		}

        /// <summary>
        /// Works like EnterInput, but the two values are the ends of a range, and the third
        /// EreignisObject field is always 0. A second value of 0 means no range: entering 3 and 7
        /// sends objects for 3 and 7, while 3 and 0 sends only the object for 3 with null as the
        /// second argument.
        /// </summary>
        private void EnterInputFromTo(string title, string text1, string text2, Command befehl, DeviceType typ, string value1, string value2, Action reworkAction)
		{
			_displayMachine.EnterInput(title, text1, text2, value1, value2, async (from, to) =>
			{
				Log.Write(LogCategory.Menu, title + " " + text1 + " " + from + ", " + text2 + " " + to);
				if (to != 0)
				{
					await _controller.SendBedienung(befehl, new EreignisObject(0, from, 0, typ), new EreignisObject(0, to, 0, typ));
				}
				else
				{
					await _controller.SendBedienung(befehl, new EreignisObject(0, from, 0, typ), null);
				}
			}, reworkAction);
		}

		private void TestsBeenden(TextMenuItem item)
		{
			// The extra action is handed to the display machine along with the input, and it calls
			// ButtonLeft there.
			EnterInput("Tests beenden?", "", "", Command.BEF_TESTBETRIEB_AUS, DeviceType.DEV_GRUPPE, () =>
			{
				_displayMachine.ButtonLeft();
			});
		}

		/// <summary>
		/// With NORAGUIRangeSupported the group input asks for a from/to range, otherwise for a
		/// single group number. Switching off and on below makes the same choice.
		/// </summary>
		private void InputGruppeTesten(TextMenuItem item)
		{
			if (_model.NORAGUIRangeSupported)
			{
				EnterInputFromTo("Gruppeneingang testen", "Gruppe von", "Gruppe bis", Command.BEF_TESTBETRIEB_EIN, DeviceType.DEV_RSK_SUMMER);
			}
			else
			{
				EnterInput("Gruppeneingang testen", "Gruppe", "", Command.BEF_TESTBETRIEB_EIN, DeviceType.DEV_RSK_SUMMER);
			}
		}

		/// <summary>
		/// Outputs are addressed by loop and address, not by group number.
		/// </summary>
		private void InputAusgangTesten(TextMenuItem item)
		{
			EnterInput("Gruppenausgang testen", "Loop", "Adresse", Command.BEF_TESTBETRIEB_EIN, DeviceType.DEV_SIREN);
		}

		private void InputGruppeAbschalten(TextMenuItem item)
		{
			if (_model.NORAGUIRangeSupported)
			{
				EnterInputFromTo("Gruppeneingang abschalten", "Gruppe von", "Gruppe bis", Command.BEF_ABSCHALTEN, DeviceType.DEV_RSK_SUMMER);
			}
			else
			{
				EnterInput("Gruppeneingang abschalten", "Gruppe", "", Command.BEF_ABSCHALTEN, DeviceType.DEV_RSK_SUMMER);
			}
		}

		private void InputGruppeEinschalten(TextMenuItem item)
		{
			if (_model.NORAGUIRangeSupported)
			{
				EnterInputFromTo("Gruppeneingang einschalten", "Gruppe von", "Gruppe bis", Command.BEF_EINSCHALTEN, DeviceType.DEV_RSK_SUMMER);
			}
			else
			{
				EnterInput("Gruppeneingang einschalten", "Gruppe", "", Command.BEF_EINSCHALTEN, DeviceType.DEV_RSK_SUMMER);
			}
		}

		private void InputAusgangAbschalten(TextMenuItem item)
		{
			EnterInput("Gruppenausgang abschalten", "Loop", "Adresse", Command.BEF_ABSCHALTEN, DeviceType.DEV_SIREN);
		}

		private void InputAusgangEinschalten(TextMenuItem item)
		{
			EnterInput("Gruppenausgang einschalten", "Loop", "Adresse", Command.BEF_EINSCHALTEN, DeviceType.DEV_SIREN);
		}

		private void InputMelderEinschalten(TextMenuItem item)
		{
			InputMelder(item, "Melder einschalten", "Gruppe", "Melder", Command.BEF_EINSCHALTEN);
		}

		private void InputMelderAbschalten(TextMenuItem item)
		{
			InputMelder(item, "Melder abschalten", "Gruppe", "Melder", Command.BEF_ABSCHALTEN);
		}

		/// <summary>
		/// Shared direct input for single detectors. If the menu item came from a group list, its
		/// GruppeMelder tag prefills the group number. The entered pair is looked up by Gruppe and
		/// Melder in AlleObjekte; when nothing matches, Find gives null and MelderSchalten sends
		/// nothing. The submenu is not left afterwards.
		/// </summary>
		private void InputMelder(TextMenuItem item, string title, string text1, string text2, Command befehl)
		{
			string gruppe = "";
			GruppeMelder tag = item.Tag as GruppeMelder;

			if (tag != null)
			{
				gruppe = tag.Gruppe.ToString(); ;
			}
			_displayMachine.EnterInput(title, text1, text2, gruppe, "", (parent, child) =>
			{
                Log.Write(LogCategory.Menu, title + " " + parent + "/" + child);
				NoraObjekt element = _model.AlleObjekte.Find(m => m.Gruppe == parent && m.Melder == child);
				MelderSchalten(element, befehl, false);
			});
		}

		/// <summary>
		/// Rebuilds parentItem's children each time it runs: gruppenItems already holds the
		/// direct-entry item, and one item per group is appended after it. When AlleObjekte is
		/// empty, no submenu is built and direktSchaltAktion, if given, runs at once with an empty
		/// item.
		/// </summary>
		private void GruppenAuflisten(TextMenuItem parentItem, List<TextMenuItem> gruppenItems, Action<TextMenuItem> selectSchaltAktion, Action<TextMenuItem> direktSchaltAktion = null)
		{
			// The query is deferred, so Any and foreach each run the grouping anew. The lists
			// changed inside the loop are the ones stored in the tags.
			var gruppen = from element in _model.AlleObjekte
											group element by element.Gruppe
												into g
												select new
												{
													Nummer = g.Key,
													MelderListe = g.ToList()
												};

			if (gruppen.Any())
			{
				foreach (var gruppe in gruppen)
				{
					// The object with Melder 0 stands for the group itself. Its text names the
					// item ("Gruppe 5: " plus that text, or just "Gruppe 5: " when there is none),
					// and it is removed so that MelderListe holds only the group's other objects.
					NoraObjekt gruppenObj = gruppe.MelderListe.Find(elem => elem.Melder == 0);

                    var name = string.Format("Gruppe {0}: {1}", gruppe.Nummer, gruppenObj?.MelderText);

                    gruppe.MelderListe.Remove(gruppenObj);
					gruppenItems.Add(new TextMenuItem
					{
						Name = name,
						Command = selectSchaltAktion,
						ShowNumber = false,
						Tag = new GruppeMelder
						{
							Gruppe = gruppe.Nummer,
							MelderListe = gruppe.MelderListe,
							GruppenObj = gruppenObj
						}
					});
				}
				TextMenuItem.BuildMenu(parentItem, gruppenItems.ToArray());
				_displayMachine.ButtonSelect();
			}
			else
			{
				if (direktSchaltAktion != null)
				{
					direktSchaltAktion(new TextMenuItem());
				}
			}
		}

		/// <summary>
		/// Fills the submenu for one group from its GruppeMelder tag. A direct-entry item comes
		/// first and carries the same tag, so its input prefills the group; one item per remaining
		/// object follows. Items without such a tag are left unchanged.
		/// </summary>
		private void MelderAuflisten(TextMenuItem parentItem, Action<TextMenuItem> direktAktion, Action<TextMenuItem> schaltAktion)
		{
			GruppeMelder gruppe = parentItem.Tag as GruppeMelder;

			if (gruppe != null)
			{
				var melderItems = new List<TextMenuItem>();

				melderItems.Add(new TextMenuItem()
				{
					Name = "Direkt eingeben",
					Command = direktAktion,
					ShowNumber = false,
					Tag = gruppe
				});

				gruppe.MelderListe.ForEach(m =>
				{
					AddMelderItem(schaltAktion, m, melderItems);
				});

				TextMenuItem.BuildMenu(parentItem, melderItems.ToArray());
				_displayMachine.ButtonSelect();
			}
		}

		/// <summary>
		/// Modules are labelled by device address and other types by detector number, e.g. "Modul
		/// Adr. 12: text" or "Sensor 4: text". The object itself goes into the Tag for the later
		/// switch call.
		/// </summary>
		private void AddMelderItem(Action<TextMenuItem> schaltAktion, NoraObjekt m, List<TextMenuItem> melderItems)
		{
			string melderTyp = m.Typ == DeviceType.DEV_MODUL ? "Modul" : "Sensor";
			string adresse = m.Typ == DeviceType.DEV_MODUL ? "Adr. " + m.DeviceAdresse : m.Melder.ToString();

			melderItems.Add(new TextMenuItem()
			{
				Name = melderTyp + " " + adresse + ": " + m.MelderText,
				Command = schaltAktion,
				ShowNumber = false,
				Tag = m
			});
		}

		private void GruppenAuflistenEin(TextMenuItem parentItem)
		{
			// The direct-entry item goes first. The same input also runs on its own when there are
			// no objects to list.
			List<TextMenuItem> gruppenItems = new List<TextMenuItem> { new TextMenuItem { Name = "Direkt eingeben", Command = InputGruppeEinschalten, ShowNumber=false }  };

			GruppenAuflisten(parentItem, gruppenItems, GruppeEin, InputGruppeEinschalten);
		}

		private void GruppenAuflistenAus(TextMenuItem parentItem)
		{
			List<TextMenuItem> gruppenItems = new List<TextMenuItem> { new TextMenuItem { Name = "Direkt eingeben", Command = InputGruppeAbschalten, ShowNumber = false } };

			GruppenAuflisten(parentItem, gruppenItems, GruppeAus, InputGruppeAbschalten);
		}

		private void GruppenAuflistenTest(TextMenuItem parentItem)
		{
			List<TextMenuItem> gruppenItems = new List<TextMenuItem> { new TextMenuItem { Name = "Direkt eingeben", Command = InputGruppeTesten, ShowNumber=false } };

			GruppenAuflisten(parentItem, gruppenItems, GruppeTest, InputGruppeTesten);
		}

		/// <summary>
		/// In the single-element menus, a group item opens that group's detector list instead of
		/// switching the group.
		/// </summary>
		private void GruppenUndMelderAuflistenEin(TextMenuItem parentItem)
		{
			List<TextMenuItem> gruppenItems = new List<TextMenuItem> { new TextMenuItem { Name = "Direkt eingeben", Command = InputMelderEinschalten, ShowNumber=false } };

			GruppenAuflisten(parentItem, gruppenItems, MelderAuflistenEin, InputMelderEinschalten);
		}
		private void GruppenUndMelderAuflistenAus(TextMenuItem parentItem)
		{
			List<TextMenuItem> gruppenItems = new List<TextMenuItem> { new TextMenuItem { Name = "Direkt eingeben", Command = InputMelderAbschalten, ShowNumber = false } };

			GruppenAuflisten(parentItem, gruppenItems, MelderAuflistenAus, InputMelderAbschalten);
		}

		private void MelderAuflistenEin(TextMenuItem parentItem)
		{
			MelderAuflisten(parentItem, InputMelderEinschalten, MelderEinschalten);
		}

		private void MelderAuflistenAus(TextMenuItem parentItem)
		{
			MelderAuflisten(parentItem, InputMelderAbschalten, MelderAbschalten);
		}

		private void GruppeEin(TextMenuItem item)
		{
			GruppeSchalten(item.Tag as GruppeMelder, Command.BEF_EINSCHALTEN);
		}

		private void GruppeAus(TextMenuItem item)
		{
			GruppeSchalten(item.Tag as GruppeMelder, Command.BEF_ABSCHALTEN);
		}

		private void GruppeTest(TextMenuItem item)
		{
			GruppeSchalten(item.Tag as GruppeMelder, Command.BEF_TESTBETRIEB_EIN);
		}

		/// <summary>
		/// Sends the command for the whole group by its number, with 0 as the detector field, then
		/// calls ButtonLeft. A tag that is not a GruppeMelder yields null, and nothing is sent.
		/// </summary>
		private async void GruppeSchalten(GruppeMelder element, Command befehl)
		{
			if (element != null)
			{
				Log.Write(LogCategory.Menu, "Gruppe schalten " + element.Gruppe + " " + befehl);
				// A group without a detector-0 object is sent as a group.
				await _controller.SendBedienung(befehl, new EreignisObject(0, element.Gruppe, 0, element.GruppenObj?.Typ ?? DeviceType.DEV_GRPMELD), null);
				_displayMachine.ButtonLeft();
			}
		}

		/// <summary>
		/// Detectors are addressed by panel, loop and device address rather than by group and
		/// detector number. leaveSubmenu is true when the call comes from a list item and false
		/// when it comes from direct input.
		/// </summary>
		private async void MelderSchalten(NoraObjekt melder, Command befehl, bool leaveSubmenu)
		{
			if (melder != null)
			{
				Log.Write(LogCategory.Menu, "Melder " + befehl + ": Loop " + melder.Loop + ", Adresse " + melder.DeviceAdresse);
				await _controller.SendBedienung(befehl, new EreignisObject(melder.Zentrale, melder.Loop, melder.DeviceAdresse, melder.Typ), null);
				if (leaveSubmenu)
				{
					_displayMachine.ButtonLeft();
				}
			}
		}

		private void MelderAbschalten(TextMenuItem item)
		{
			MelderSchalten(item.Tag as NoraObjekt, Command.BEF_ABSCHALTEN, true);
		}

		private void MelderEinschalten(TextMenuItem item)
		{
			MelderSchalten(item.Tag as NoraObjekt, Command.BEF_EINSCHALTEN, true);
		}

		private void BfstAbschalten(TextMenuItem item)
		{
			// Both fire-control entries run the BFST direct key, which asks before it switches
			// off or on, whichever the present state calls for.
			Log.Write(LogCategory.Menu, "BrandfallSteuerungenSchalten");
			_controller.DirektSchaltBefehl(DisplayController.DirektSchaltKommando.BfstAb);
		}

		private void BfstEinschalten(TextMenuItem item)
		{
			Log.Write(LogCategory.Menu, "BrandfallSteuerungenSchalten");
			_controller.DirektSchaltBefehl(DisplayController.DirektSchaltKommando.BfstAb);
		}

		#endregion

		#region Helper class

		/// <summary>
		/// Tag payload of a group item: the group number, its Melder 0 object (which may be null)
		/// and its other objects.
		/// </summary>
		private class GruppeMelder
		{
			public long Gruppe { get; set; }
			public NoraObjekt GruppenObj { get; set; }
			public List<NoraObjekt> MelderListe { get; set; }
		}
		#endregion
	}
}
