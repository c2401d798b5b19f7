using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using BioDSLib;
using Ralralin.Document_Forms;
using Ralralin.Document_Forms.ViewForms;
using Ralralin.Pref;

namespace Ralralin
{
	// Global des évèments
	public class ProgressChangedEventArg : EventArgs
	{
		public ProgressChangedEventArg(TimeSpan ellapsedTime)
		{
			_EllapsedTime = ellapsedTime;
		}
		// Temps écoulé depuis le départ du controller
		public TimeSpan EllapsedTime
		{
			get{return _EllapsedTime;}
		}

		private TimeSpan _EllapsedTime;
	}

	// Classe capable de superviser la fin de la capture.
	public class CaptureMonitor
	{
public
		CaptureMonitor(Form caller, StartAcqCallback aStartAcqCallback, EndAcqCallBack anEndAcqCallback,
			double maxDuration, bool enableDelay, double delay)
		{
			_Caller = caller;
			StartAcqDlg = aStartAcqCallback;
			EndAcqDlg = anEndAcqCallback;
			// Fractional milliseconds are truncated; the value is the Forms timer interval, which
			// must be positive.
			MaxDuration = (int)maxDuration;
			EnableDelay = enableDelay;
			_Delay = delay;
		}

		// Evènement appelé pendant l'enregistrement
		public event ProgressChangedDlg ProgressChanged = null;

		// La durée maximale d'enregistrement. S'écoule peut être avant l'arrêt manuel
		private int MaxDuration;
		// True si il doit y avoir un délai avant l'enregistrement
		private bool EnableDelay;
		private double _Delay;
		// Fonction à appeler
		private StartAcqCallback StartAcqDlg = null;
		// Fonction à appeler
		private EndAcqCallBack _EndAcqDlg = null;
		// Control parent.
		private Form _Caller = null;
		// Pour un arrêt de l'enregistrement par l'utilisateur
		private bool _ForceToStop = false;
		public bool ForceToStop
		{
			set{_ForceToStop = value;}
		}
		private bool TimeElapsed = false;
		private bool DelayElapsed = false;
		private DateTime _StartTime;
		public DateTime StartTime
		{
			get{return _StartTime;}
		}

		// Lance la surveillance de la capture
public
		void Monitor()
		{
			if (EnableDelay)
				WaitDelay();

			// Stopping during the delay skips the start callback and reports a duration of 0 to
			// the end callback.
			if (!_ForceToStop)
			{
				if (StartAcqDlg != null)
					StartAcqDlg();
				// On démarre le chrono
				_StartTime = DateTime.Now;
				long aStartTicks = _StartTime.Ticks;
				// On initialise les variables pour gérer le timer
				TimeElapsed = false;

				// Gestion du timer d'enregistrement
				// A Forms timer ticks only on a thread that already has a message queue (Mono); pumping once makes it.
				Application.DoEvents();
				System.Windows.Forms.Timer aDurationTimer = new System.Windows.Forms.Timer();
				aDurationTimer.Interval = MaxDuration;
				aDurationTimer.Tick += new EventHandler(this.OnDurationTimerTimeout);
				aDurationTimer.Enabled = true;
				aDurationTimer.Start();

				// On envoie un message pour avancer le chrono
				DateTime aProgressPreviousTime = _StartTime;

				while ((!TimeElapsed) && (!_ForceToStop))
				{
					// The duration timer is a Forms timer, so its Tick only arrives while messages
					// are pumped here.
					Application.DoEvents();
					DateTime aProgressCurrentTime = DateTime.Now;
					if ((aProgressCurrentTime - aProgressPreviousTime).TotalMilliseconds >= 1000)
					{
						// On envoie un message pour avancer le chrono
						if (ProgressChanged != null)
							ProgressChanged(this, new ProgressChangedEventArg(aProgressCurrentTime - _StartTime));
						aProgressPreviousTime = aProgressCurrentTime;
					}
				}

				aDurationTimer.Dispose(); aDurationTimer = null;

				DateTime anEndTime = DateTime.Now;
				if (ProgressChanged != null)
					ProgressChanged(this, new ProgressChangedEventArg(anEndTime - _StartTime));
				// Ticks are 100 ns, so dividing by 10000 gives milliseconds, for example 25000000
				// ticks gives 2500 ms.
				long aDuration = (anEndTime.Ticks - aStartTicks)/10000; // En millisecondes
				if (_EndAcqDlg != null)
					_EndAcqDlg(aDuration);
			}
			else
			{
				if (_EndAcqDlg != null)
					_EndAcqDlg(0);
			}
		}

		// Démarre et surveille le timer de démarrage
void WaitDelay()
		{
			// Seconds to milliseconds, for example 2.5 gives 2500; 10 ms or less means no delay.
			int aDelay = (int)(_Delay * 1000);
			if (aDelay > 10)
			{
				_Caller.Cursor = Cursors.WaitCursor;
				DelayElapsed = false;
				System.Threading.Timer aDelayTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.OnDelayTimerTimeout), null, aDelay, Timeout.Infinite);

				while ((!DelayElapsed) && (!_ForceToStop))
				{
					// Messages are not pumped here; the thread-pool timer sets the flag from
					// another thread.
					Thread.Sleep(100);
				}
				aDelayTimer.Dispose();

				_Caller.Cursor = Cursors.Default;
				if (!_ForceToStop)
					Utilities.PlaySound(kSound.AttentionPlease);
			}
		}

		// Délai de démarrage écoulé.
void OnDelayTimerTimeout(Object stateInfo)
		{
			DelayElapsed = true;
		}

		// Le temps d'enregistrement écoulé.
void OnDurationTimerTimeout(object sender, EventArgs e)
		{
			TimeElapsed = true;
		}

		// Délégation d'un appel à la fin de la capture (couplée au démarrage)
		public EndAcqCallBack EndAcqDlg
		{
			get{return _EndAcqDlg;}
			set{_EndAcqDlg = value;}
		}
	}

	/// <summary>
	/// Undoable photo change holding its own clones of the old and new images, released in Dispose.
	/// </summary>
	public class UndoCmd_SetPhoto : Utility_classes.UndoCommand
	{
public UndoCmd_SetPhoto(ICameraMixForm cmxForm, Image photo)
		{
			_CmxForm = cmxForm;
			try
			{
				// Without a photo before, undo clears it again (the box shows the default photo then).
				if (cmxForm.CurrentDocument.PhotoPresent)
					_PreviousPhoto = (System.Drawing.Image)cmxForm.Photo.Clone();

				// A null photo clears it: the window shows the default photo and the test has none.
				if (photo != null)
					_NewPhoto = _PreviousNewPhoto = (System.Drawing.Image)photo.Clone();
			}
			catch
			{
			}
		}
		// Annulation
		public override void Dispose()
		{
			base.Dispose();
			if (_PreviousPhoto != null)
				_PreviousPhoto.Dispose();
			if (_NewPhoto != null)
				_NewPhoto.Dispose();
		}

		// Exécute la commande
public override void Do()
		{
			try
			{
				// _PreviousNewPhoto points to whichever clone should be shown: the new one after
				// Do or Redo, the old one after Undo.
				_CmxForm.Photo = _PreviousNewPhoto;
			}
			catch
			{
			}
		}

		// Annule la commande
public override void Undo()
		{
			_PreviousNewPhoto = _PreviousPhoto;
			Do();
		}

		// Ré-exécute la commande
public override void Redo()
		{
			_PreviousNewPhoto = _NewPhoto;
			Do();
		}

		// Retourne le texte dépendant de la langue désignant le type de la commande.
public override string GetText()
		{
			return Utilities.GetString("Lien_pour_faire_une_capture_video");
		}

		private ICameraMixForm _CmxForm;
		private Image _PreviousPhoto;
		private Image _NewPhoto;
		private Image _PreviousNewPhoto;
	}
}
