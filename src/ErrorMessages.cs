/*
 * Shows the launcher's error and question dialogs. A caller passes an ErrorType, an optional extra
 * message and an owner form. A switch picks the caption, text, icon and buttons, and a
 * MetroMessageBox displays them. The returned DialogResult lets callers act on the cases that ask
 * Yes or No.
 */
using System.Windows.Forms;
using MetroFramework;

namespace GameUpdater
{
	internal static class ErrorMessages
	{
		/// <summary>
		/// For types whose text is fixed; passes an empty extra message.
		/// </summary>
		public static DialogResult showError(ErrorType errType, Form owner = null)
		{
			return ErrorMessages.showError(string.Empty, errType, owner);
		}

		public static DialogResult showError(string msg, ErrorType errType, Form owner = null)
		{
			// These defaults stay unless a case replaces them: the caller's text, a generic
			// caption, an exclamation icon and a single OK button.
			string text = msg;
			string caption = "Nastala chyba";
			MessageBoxIcon icon = MessageBoxIcon.Exclamation;
			MessageBoxButtons buttons = MessageBoxButtons.OK;

			switch (errType)
			{
				// This case and GameIsRunning, XmlError, CleanInstallWrongDir and
				// DeletingTooManyFiles switch to YesNo buttons, so the caller gets back the user's
				// choice.
				case ErrorType.RTPOfferDownload:
					text = "Zdá se, že RTP není nainstalován. Chcete RTP stáhnout? (~230 MB)";
					buttons = MessageBoxButtons.YesNo;
					break;
				case ErrorType.MissingExe:
					caption = "CHYBA! " + MainFrame.gameName + ".exe nenalezen!";
					text = "Přesuňte Launcher do root složky Bloody Rain nebo stiskněte tlačítko aktualizace a hra se Vám stáhne do aktuálního adresáře.";
					icon = MessageBoxIcon.Hand;
					break;
				case ErrorType.MissingIni:
					caption = "CHYBA! " + MainFrame.gameName + ".ini nenalezen!";
					text = "Bez konfiguračního souboru se nemůže hra spustit! Stiskněte tlačítko aktualizace a launcher Vám stáhne potřebné soubory.";
					icon = MessageBoxIcon.Hand;
					break;
				case ErrorType.MissingReqFiles:
					caption = "CHYBA! Některé klíčové soubory nebyly nenalezeny!";
					text = "Některé důležité soubory ke spuštění hry nebyly nalezeny. Stáhněte si prosím novou aktualizaci.";
					icon = MessageBoxIcon.Hand;
					break;
				// Only System, General and the fallback case put msg into the text; every other
				// type ignores it.
				case ErrorType.System:
					caption = "Kritická systémová chyba";
					text = "Nastala kritická systémová chyba! \n" + msg;
					icon = MessageBoxIcon.Hand;
					break;
				case ErrorType.General:
					text = msg;
					break;
				case ErrorType.Network:
					caption = "Chyba spojení";
					text = "Nastala chyba během navazování spojení se serverem. Zkontrolujte své internetové připojení.";
					break;
				case ErrorType.ServerNotResponding:
					caption = "CHYBA! Vzdálený server neodpovídá";
					text = "Vyskytla se chyba. Ke vzdálenému serveru se nelze připojit. Opakujte akci později.";
					icon = MessageBoxIcon.Hand;
					break;
				case ErrorType.GameIsRunning:
					caption = "Varování! Snažíte se spustit druhou instanci hry!";
					text = "Jedna instance hry je již spuštěna. Nelze mít spuštěny dvě instance simultánně.Aby jste mohli hru spustit, musí být předchozí instance ukončena.\nPřejete si ukončit běžící instaci hry a spustit novou?";
					buttons = MessageBoxButtons.YesNo;
					break;
				case ErrorType.XmlError:
					caption = "Chyba serverového XML";
					text = "Serverový XML soubor obsahuje cizí znaky nebo nelze načíst korektně. Přesto stáhnout nejnovější verzi?";
					icon = MessageBoxIcon.Hand;
					buttons = MessageBoxButtons.YesNo;
					break;
				case ErrorType.CleanInstallWrongDir:
					caption = "Varování! Žádné části hry nebyly nalezeny";
					text = "Launcher v jeho adresáři nenalezl žádné známky hry. Opravdu chcete provést argument -cleanInstall? \nLauncher smaže veškeré soubory v jeho aktuálním adresáři. Tuto akci nelze vrátit zpět!";
					buttons = MessageBoxButtons.YesNo;
					break;
				case ErrorType.DeletingTooManyFiles:
					caption = "Varování! Adresář obsahuje větší množství dat";
					text = "Launcher v jeho adresáři nalezl větší množství dat. Je možné, že je launcher umístěn ve špatném adresářiOpravdu chcete provést argument -cleanInstall? \nLauncher smaže veškeré soubory v jeho aktuálním adresáři. Tuto akci nelze vrátit zpět!";
					buttons = MessageBoxButtons.YesNo;
					break;
				// Any type not listed above is treated as fatal: the box includes msg, and
				// Application.Exit is called once that box is dismissed.
				default:
					caption = "Nastala chyba!";
					text = "Nastala neznámá chyba!\n" + msg + "\nRestartujte prosím aplikaci.";
					icon = MessageBoxIcon.Hand;
					MetroMessageBox.Show(owner, text, caption, buttons, icon);
					Application.Exit();
					break;
			}

			return MetroMessageBox.Show(owner, text, caption, buttons, icon);
		}
	}
}
