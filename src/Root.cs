/*
 * Acts as the static hub of the plugin. Initialize builds the shared UI colors, the settings, the
 * logger and the windows and services in a fixed order, and stores them in static fields that the
 * rest of the program reads. Calls into the helper DLL supply host UI colors, config paths and
 * script execution, and register WinForms handles with the host. The instance methods are entry
 * points the native wrapper calls around rendering and shutdown: they move color-correction,
 * stamper and output settings to and from serialized strings, and forward numbered commands to
 * ExternalCommandProcessor. They and UIColorsChanged dereference objects that only Initialize
 * creates, so they must run after it succeeds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using VFBPlus2.ColorCorrection;
using VFBPlus2.FilmStrip;
using VFBPlus2.Stamper;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace VFBPlus2
{
	public class Root
	{
		internal const string	VFBPLUSDLX="VFBPlus2.dlx";
		internal const float	VFBPlusVersion	= 2.81f;
		internal static string	VFBPlusVersionDescriptor=string.Empty;

		/// <summary>
		/// Full path of the config file. InitSettings sets it outside render-slave mode, and it
		/// stays null in that mode.
		/// </summary>
		internal static string	settingsFile;

		internal static WindowWrapper	Wrapper;

		// color stuff
		internal static Color	ForeColor;
		internal static Color	BackColor;
		internal static Color	CheckedColor;
		internal static Color	FrameLowColor;
		internal static Color	FrameHighColor;
		internal static Color	WindowColor;
		internal static Color	WindowTextColor;
		internal static Color	DisabledTextColor;
		/// <summary>
		/// GDI objects built from the colors above by InitGdiObjects. They are disposed and rebuilt
		/// together whenever the UI colors change.
		/// </summary>
		internal static SolidBrush	ForeBrush;
		internal static SolidBrush	BackBrush;
		internal static SolidBrush	CheckedBrush;
		internal static SolidBrush	WindowTextBrush;
		internal static Pen			BackPen;
		internal static Pen			ForePen;
		internal static Pen			FrameLowPen;
		internal static Pen			FrameHighPen;		
		internal static SolidBrush	DisabledTextBrush;

		private enum ColorManID : Int32 // Just copy paste from kColorMan.h
		{
			kBackground			= 0,
			kText				= 1,
			kHilight			= 5,
			kShadow				= 6,
			kWindow				= 7,
			kWindowText			= 12,
			kPressedButton		= 25,
		} 

		// Flyoff menu
		internal static Controls.FlyoffMenu	FlyoffMenu;

		/// <summary>
		/// The base height of 32 pixels is scaled for DPI, so a factor of 1.5 gives 48.
		/// </summary>
		internal static int	ToolbarHeight = (int)(32 * Dpi.DpiScalingFactor);


		public static SettingsClass	Settings;

		public static	VFB				VFB;
		internal static	IconProvider	IconProvider;
		public static	Toolbar			Toolbar;
		public static	List<ToggleWindow>	ToggleWindows;
		public static	History			History;

		public static	MainWindow		MainWindow;
		internal static	MaxWindow		MaxWindow;
		internal static	AutoSaver		AutoSaver;
		public static	CCHostForm		CCHostForm;
		public static	Histogram		Histogram;
		public static	VFBPlus2.FilmStrip.FilmStrip		FilmStrip;
		public static	FilmStripHostForm	FilmStripHostForm;
		public static	StamperForm		StamperForm;

		public static bool				ShowTime;							// from edit/preferences.
		public static int				processingTime;		// elapsed processing time of all currently shown images, is updated by image A only
		internal static NetOps			NetOps;
		public static SystemInfo		SystemInfo;

		internal static bool						RenderSlaveMode;
		/// <summary>
		/// Initialize sets this to 3 on a render slave and to -4 when the EULA is rejected. Any
		/// value of 0 or less keeps the toolbar inactive at startup.
		/// </summary>
		public	static int				LicenseState=1;
		internal static bool						Unicode;
		internal static ProcessPriorityClass		processPriority;

		public static bool				Initialized;

		[DllImport(Root.VFBPLUSDLX)]
		private static extern void	GetPlugCfgDirPath(StringBuilder sb);
		[DllImport(Root.VFBPLUSDLX)]
		private static extern void	GetStartupScriptDirPath(StringBuilder sb);
		[DllImport(Root.VFBPLUSDLX)]
		internal static extern void	DisableAccel();
		[DllImport(Root.VFBPLUSDLX)]
		internal static extern void	EnableAccel();
		[DllImport(Root.VFBPLUSDLX)]
		internal static extern bool	RegisterDialog(IntPtr hWnd);
		[DllImport(Root.VFBPLUSDLX)]
		internal static extern bool	UnregisterDialog(IntPtr	hWnd);
		[DllImport(Root.VFBPLUSDLX)]
		private static extern void GetMaxUIColor(int colorID, ref byte R, ref byte G, ref byte B);
		[DllImport(Root.VFBPLUSDLX)]
		private static extern bool	IsRenderSlave();

		[DllImport(Root.VFBPLUSDLX)]
		internal static extern void ExecuteMaxScript(string command);
 
		/// <summary>
		/// The native call fills the three bytes in place. FromArgb with three arguments gives an
		/// opaque color, so the alpha is 255.
		/// </summary>
		private static Color CreateColor(ColorManID id)
		{
			byte R=0,G=0,B=0;
			GetMaxUIColor((Int32)id, ref R, ref G, ref B);
			return Color.FromArgb(R,G,B);
		}

		/// <summary>
		/// Walks the whole control tree recursively, so every nested child handle is registered as
		/// well. Reading Handle makes WinForms create the window if it does not exist yet.
		/// </summary>
		internal static void	RegisterControl(Control ctrl)
		{
			RegisterDialog(ctrl.Handle);
			foreach(Control ctl in ctrl.Controls)
			{
				RegisterControl(ctl);
			}
		}
		/// <summary>
		/// Mirrors RegisterControl, unregistering the control and all of its descendants.
		/// </summary>
		internal static void	UnRegisterControl(Control ctrl)
		{
			UnregisterDialog(ctrl.Handle);
			foreach(Control ctl in ctrl.Controls)
			{
				UnRegisterControl(ctl);
			}
		}

		internal static void	RegisterHandle(IntPtr hWnd)
		{
			RegisterDialog(hWnd);
		}

		internal static void	UnRegisterHandle(IntPtr hWnd)
		{
			UnregisterDialog(hWnd);
		}

		private static void Log(string text)
		{
			Logger.Log(text);
		}

		#region Events

		public static event EventHandler	SettingsChanged;
		/// <summary>
		/// Subscribers run first. The logger is then reconfigured, so edits to the logging mode or
		/// file take effect at once.
		/// </summary>
		internal static void OnSettingsChanged()
		{
			if (SettingsChanged!=null)
			{
				SettingsChanged(null,EventArgs.Empty);
			}
			InitLogger();
		}

		public static event EventHandler	MainWindowSizeChanged;
		internal static void OnMainWindowSizeChanged()
		{
			if (MainWindowSizeChanged!=null)
			{
				MainWindowSizeChanged(null,EventArgs.Empty);
			}
		}

		#endregion

		internal static void DebugLog(string text)
		{
		}

		/// <summary>
		/// Double quotes become underscores so the text cannot end the verbatim string literal in
		/// the script. For example, say "hi" is sent as the text say _hi_.
		/// </summary>
		internal static void PrintToListener(string text)
		{
			ExecuteMaxScript("print @\""+text.Replace("\"","_")+"\"");
		}

		#region Initialization

		/// <summary>
		/// The disabled text color is fixed rather than read from the host. InitGdiObjects must run
		/// last because the brushes and pens copy these colors.
		/// </summary>
		private static void InitColors()
		{
			ForeColor = Root.CreateColor(ColorManID.kText);
			BackColor = Root.CreateColor(ColorManID.kBackground);
			CheckedColor = Root.CreateColor(ColorManID.kPressedButton);
			FrameLowColor = Root.CreateColor(ColorManID.kHilight);
			FrameHighColor = Root.CreateColor(ColorManID.kShadow);
			WindowColor = Root.CreateColor(ColorManID.kWindow);
			WindowTextColor = Root.CreateColor(ColorManID.kWindowText);
			DisabledTextColor = Color.FromArgb(140, 140, 140);
			InitGdiObjects();
		}

		/// <summary>
		/// Assumes InitGdiObjects has already run. Any null field throws here.
		/// </summary>
		private static void DisposeGdiObjects()
		{
			ForeBrush.Dispose();
			BackBrush.Dispose();
			CheckedBrush.Dispose();
			WindowTextBrush.Dispose();
			ForePen.Dispose();
			BackPen.Dispose();
			FrameLowPen.Dispose();
			FrameHighPen.Dispose();
			DisabledTextBrush.Dispose();
		}

		private static void InitGdiObjects()
		{
			ForeBrush = new SolidBrush(ForeColor);
			BackBrush = new SolidBrush(BackColor);
			CheckedBrush = new SolidBrush(CheckedColor);
			WindowTextBrush = new SolidBrush(WindowTextColor);
			ForePen = new Pen(ForeColor);
			BackPen = new Pen(BackColor, 2.0f);
			FrameLowPen = new Pen(FrameLowColor);
			FrameHighPen = new Pen(FrameHighColor);
			DisabledTextBrush = new SolidBrush(DisabledTextColor);
		}

		/// <summary>
		/// Valid only after Initialize has succeeded: the old GDI objects are disposed before
		/// InitColors replaces them, and the forms, toolbar and toggle windows must already exist.
		/// </summary>
		public static void UIColorsChanged()
		{
			DisposeGdiObjects();
			InitColors();

			// Picture Window only
			CCHostForm.InitColors();
			FilmStripHostForm.InitColors();

			// MainWindow forms
			StamperForm.InitColors();

			// invalidate all forms
			Toolbar.Invalidate();
			foreach(var form in ToggleWindows)
			{
				form.toggleBar.Invalidate();
			}
		}

		/// <summary>
		/// A log file path is applied only in File mode. Other modes leave the previous LoggingFile
		/// value untouched.
		/// </summary>
		private static void InitLogger()
		{
			Logger.LoggingMode = Settings.loggingMode;
			if (Settings.loggingMode == Logger.Mode.File)
			{
				Logger.LoggingFile = Settings.logFile;
			}
		}

		/// <summary>
		/// Each step first records a location code. If a step throws, the negated code is returned,
		/// so a failure inside InitSettings returns -3020. On success the license state is returned
		/// instead: 1 by default, 3 on a render slave, or -4 after the EULA was rejected.
		/// Initialized stays false unless every step completes.
		/// </summary>
		public static int Initialize(IntPtr hwnd, bool unicode)
		{
			Initialized=false;
			int	location = 3000;
			
			Unicode = unicode;
            try
			{
				// Slave mode is decided first, because later steps skip dialogs, the old-version
				// check and network setup based on it.
				if (IsRenderSlave())
				{
					LicenseState = 3;	// render slave license state
					RenderSlaveMode = true;
				}

				location = 3010;

				Root.Wrapper	= new WindowWrapper(hwnd);

				location = 3012;

				Root.InitColors();

				// check if previously version was installed, and if so - alert user to fix it.
				if (!RenderSlaveMode)
				{
					Root.CheckForOldVersion();
				}

				location = 3020;

				// Everything after this point reads Settings, including the debug-log check, the
				// logger, the EULA flag and the temp-folder check.
				Root.InitSettings();

				location = 3023;

				if (!RenderSlaveMode)
				{
					Root.CheckForDebugLogActive();
				}

				location = 3030;

				InitLogger();

				location = 3035;

				// If the user rejects the EULA, initialization still continues. The negative
				// license state only keeps the toolbar inactive.
				if ( (!Root.Settings.eulaApproved28) && (!RenderSlaveMode))
				{
					// Show EULA
					using (EULADialog	eulaWin = new EULADialog())
					{
						eulaWin.ShowDialog();
						if (eulaWin.approved)
						{
							Settings.eulaApproved28=true;
							Settings.Save();
						}
						else
						{
							LicenseState = -4; // user rejected EULA!
						}
					}
				}

				location = 3038;

				Root.IconProvider	= new IconProvider();

				location = 3040;
				FlyoffMenu = new Controls.FlyoffMenu();

				location = 3050;

				Root.VFB	= new VFB();

				location = 3060;

				Root.Toolbar= new Toolbar();

				location = 3065;

				Root.ToggleWindows = new List<ToggleWindow>();

				location = 3070;

				Root.MainWindow		= new MainWindow();

				location = 3080;

				Root.MaxWindow		= new MaxWindow();

				location = 3090;

				Root.MaxWindow.Hwnd	= hwnd;

				location = 3100;

				Root.MaxWindow.Active=true;

				location = 3110;

				// History has to exist before VFB registers with it.
				Root.History	= new History();
				Root.VFB.RegisterHistory();

				location = 3120;

				Root.Histogram	= new Histogram();

				location = 3130;

				Root.CCHostForm		= new CCHostForm();

				location = 3140;
				Root.FilmStrip		= new VFBPlus2.FilmStrip.FilmStrip();

				location = 3150;
				Root.FilmStripHostForm		= new FilmStripHostForm();

				location=3160;
				Root.StamperForm				= new StamperForm();

				location=3170;
				Root.SystemInfo	= new SystemInfo();

				location=3172;
				Root.AutoSaver = new AutoSaver();

				location = 3180;
				// The plugin starts active only when the settings ask for it and the license state
				// is positive.
				Root.Toolbar.VFBPlusActive = Root.Settings.enabledOnStartup && (Root.LicenseState > 0);

				location = 3190;

				// This runs after History and AutoSaver exist. It may delete history files, which
				// happens before LoadExistingHistory reads them.
				Root.CheckTempFolderSize();

				location = 3200;

				if (!RenderSlaveMode)
				{
					Root.NetOps = new NetOps();
				}

				location=3210;
				if (!RenderSlaveMode)
				{
					if (!Root.Settings.deleteHistoryOnShutdown)
					{
						Root.History.LoadExistingHistory();
					}
				}
			}
			catch(Exception e)
			{
				if (!RenderSlaveMode)
				{
					MessageBox.Show(string.Format(Resources.RootFailedInit, location, e.Message), "VFBPlus2", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				return (location * -1);
			}


			Initialized=true;

			return LicenseState;	// success + license state
		}



		/// <summary>
		/// Loads settings from config file
		/// </summary>
		static void InitSettings()
		{
			// A render slave never reads the config file and always uses defaults. On a successful
			// load, Settings is left to SettingsClass.Load; this method assigns it only on the
			// slave, missing-file and failure paths.
			if (RenderSlaveMode)
			{
				Root.Settings = new SettingsClass();
				return;
			}

			// The native call writes the directory into this 1024-character buffer.
			StringBuilder sb = new StringBuilder(1024);
			Root.GetPlugCfgDirPath(sb);

			settingsFile = sb.ToString()+"\\VFBPlus2.cfg";
			
			if (System.IO.File.Exists(Root.settingsFile))
			{
				try
				{
					SettingsClass.Load();
				}
				catch(Exception e)
				{
					MessageBoxExt.ShowError(string.Format(Resources.RootSettingsMismatchA, e.Message,e.InnerException));
					// The unreadable file is renamed so that the next save does not overwrite it.
					// If the rename fails, for example because a backup already exists, the error
					// is ignored and defaults are still used.
					try
					{
						System.IO.File.Move(Root.settingsFile, sb.ToString()+"\\VFBPlus2_BACKUP.cfg");
					}
					catch
					{}
					Root.Settings = new SettingsClass();
				}
			}
			else
			{
				Root.Settings = new SettingsClass();
			}
		}


		/// <summary>
		/// Gets temp folder size, if above limit, warn user and offer to delete history
		/// </summary>
		internal static void CheckTempFolderSize()
		{
			// The check is skipped entirely when the size warning is disabled.
			if (!Settings.sizeWarning)
			{
				return;
			}

			System.IO.DirectoryInfo	dir = new System.IO.DirectoryInfo(Settings.historyPath);
			// Only top-level files whose names start with VFBPlus2_ are counted and deleted.
			System.IO.FileInfo[]	files = dir.GetFiles("VFBPlus2_*.*",System.IO.SearchOption.TopDirectoryOnly);

			long size = 0;
			foreach(System.IO.FileInfo f in files)
			{
				size+=f.Length;
			}

			// The megabyte limit is cast to long before multiplying so that large limits cannot
			// overflow int. A limit of 500 becomes 524,288,000 bytes.
			if (size > (long)Settings.sizeWarningSize*1024*1024)
			{
				// A slave cannot show dialogs, so it deletes the files without asking.
				if (RenderSlaveMode)
				{
					foreach(System.IO.FileInfo f in files)
					{
						f.Delete();
					}
					return;
				}
				DialogResult	ret = MessageBoxExt.ShowMessage(
					string.Format(Resources.RootTempFolderSize,Settings.sizeWarningSize.ToString()),
					MessageBoxButtons.YesNo,MessageBoxIcon.Warning);
				if (ret==DialogResult.Yes)
				{
					foreach(System.IO.FileInfo f in files)
					{
						f.Delete();
					}
				}
			}
		}

		private static void CheckForOldVersion()
		{
			StringBuilder sb = new StringBuilder(1024);
			Root.GetStartupScriptDirPath(sb);
			string startupScriptDir = sb.ToString();

			// The search covers all subfolders of the startup script directory. When nothing
			// matches, the user is never prompted.
			string[] files = System.IO.Directory.GetFiles(startupScriptDir, "vfbplus.*", System.IO.SearchOption.AllDirectories);
			if (files.Length == 0)
			{
				return;
			}

			DialogResult ret = MessageBoxExt.ShowMessage(
					Resources.RootOlderVersionInstalled,
					MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (ret == DialogResult.Yes)
			{
				bool succ = false;
				// The first failed delete skips the rest of the files and the script callback
				// removal, and the failure message is shown.
				try
				{
					foreach (string file in files)
					{
						System.IO.File.Delete(file);
					}
					Root.ExecuteMaxScript("callbacks.RemoveScripts id:#VFBPlus");
					succ = true;
				}
				catch 
				{}

				if (succ)
				{
					MessageBoxExt.ShowInfo(Resources.RootOldVerUninstallSuccess);
				}
				else
				{
					MessageBoxExt.ShowWarning(Resources.RoolOldVerUninstallFailed);
				}
			}
		}

		private static void CheckForDebugLogActive()
		{
			// The prompt appears whenever logging is on, except on the one machine whose name is
			// hard-coded here. Answering Yes turns logging off in the saved settings and in the
			// live logger.
			if (Root.Settings.loggingMode != Logger.Mode.NoLogging
				&& Environment.MachineName != @"DEV-WORKSTATION")
			{
				DialogResult ret = MessageBoxExt.ShowMessage(
						Resources.RootDebugLogActiveWarning,
						MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
				if (ret == DialogResult.Yes)
				{
					Root.Settings.loggingMode = Logger.Mode.NoLogging;
					Root.Settings.Save();
					Logger.LoggingMode = Logger.Mode.NoLogging;
				}
			}
		}

		#endregion

		#region Callbacks from dotnetWrapper.cpp

		/// <summary>
		/// Returns an empty string when output is not configured. Otherwise serialization is tried
		/// up to three times, and an empty string is returned if every attempt throws.
		/// </summary>
		public string	GetBackburnerOutputSettings()
		{
			if (!Root.Settings.outputBackburnerRenders)	// not outputting so no need to do that
			{
				return string.Empty;
			}

			BackburnerOutputSettings settings = BackburnerOutputSettings.CreateFromGeneralSettings();
			int retryCount=0;
			while (retryCount<3)
			{
				try
				{
					return settings.Serialize();
				}
				catch
				{
					Log (string.Format("Failed to serialize backburner output settings. Retrying {0}/3...",retryCount));
					retryCount++;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Called only when starting rendering locally
		/// </summary>
		public void	SetBackburnerOutputSettings(string bbSettingsString)
		{
			if (string.IsNullOrEmpty(bbSettingsString))
			{
				return;
			}

			// The parsed values are written back into the general settings.
			BackburnerOutputSettings settings = BackburnerOutputSettings.LoadFromString(bbSettingsString);
			settings.ApplyToGeneralSettings();
		}

		/// <summary>
		/// return value:
		///     valid XML string - for backburner processing
		///     empty string - to indicate not to send anything
		/// </summary>
		public string GetCurrentCCString()
		{
			// Serialized when either saving CC in the scene or render output is enabled. The retry
			// pattern is the same as in GetBackburnerOutputSettings.
			if (!(Root.Settings.saveCCinScene || Root.Settings.outputBackburnerRenders))	// not outputting so no need to do that
			{
				return string.Empty;
			}

			int		retryCount=0;
			while (retryCount<3)
			{
				try
				{
					return ColorInfo.Global.Serialize();
				}
				catch
				{
					Log (string.Format("Failed to serialize currentCC settings. Retrying {0}/3...",retryCount));
					retryCount++;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// On a load failure the exception is logged and the toolbar icons are not refreshed. A
		/// successful load updates the CC and stamper icons.
		/// </summary>
		public void SetCurrentCCString(string ccXmlString)
		{
			Log("Loading CC settings from scene...");

			try
			{
				ColorInfo.Global.LoadFromString(ccXmlString);
			}
			catch(Exception e)
			{
				Log ("Failed to load global color correction settings from file. Exception: "+e);
				return;
			}
			Root.Toolbar.UpdateStamperandCCIcons();

			Log("CC settings loaded.");
		}

		/// <summary>
		/// Unlike the global CC getter, this always serializes, with no settings check.
		/// </summary>
		public string GetColorInfoByViewContainerString()
		{
			int retryCount = 0;
			while (retryCount < 3)
			{
				try
				{
					return ColorInfo.ViewColorInfos.Serialize();
				}
				catch
				{
					Log(string.Format("Failed to serialize currentCC settings. Retrying {0}/3...", retryCount));
					retryCount++;
				}
			}

			return string.Empty;
		}

		public void SetColorInfoByViewContainserString(string containerXmlString)
		{
			Log("Loading CC settings from scene...");

			try
			{
				ColorInfo.ViewColorInfos.LoadFromString(containerXmlString);
			}
			catch (Exception e)
			{
				Log("Failed to load CamLink color correction settings from file. Exception: " + e);
				return;
			}
			Root.Toolbar.UpdateStamperandCCIcons();

			Log("CC settings loaded.");
		}

		/// <summary>
		/// Serialized when either stamping in the scene or render output is enabled, again with up
		/// to three attempts.
		/// </summary>
		public string GetCurrentStamperString()
		{
			if (!(Root.Settings.saveStampingInScene || Root.Settings.outputBackburnerRenders))	// not outputting so no need to do that
			{
				return string.Empty;
			}

			int		retryCount=0;
			while (retryCount<3)
			{
				try
				{
					return StampingInfo.Global.Serialize();
				}
				catch
				{
					Log (string.Format("Failed to serialize currentCC settings. Retrying {0}/3...",retryCount));
					retryCount++;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// The XML is handed to StamperForm. A load failure is logged and returns early, before the
		/// icon refresh.
		/// </summary>
		public void SetCurrentStamperString(string stamperXmlString)
		{
			Log("Loading Stamper settings from scene...");

			try
			{
				Root.StamperForm.LoadFromXMLString(stamperXmlString);
			}
			catch(Exception e)
			{
				Log ("Failed to load Stamper settings from file. Exception: "+e);
				return;
			}
			Root.Toolbar.UpdateStamperandCCIcons();

			Log("Stamper settings loaded.");
		}

		/// <summary>
		/// The call is ignored while no A image is loaded.
		/// </summary>
		public void	SetFrame(int frame)
		{
			if (Root.VFB.ImageA!=null)
			{
				Root.VFB.ImageA.SetFrame(frame);
			}
		}

		public void	ImageViewerVisible(IntPtr mainWindow)
		{
			Logger.Log("Entered ImageViewerVisible");
			WindowGrabber.GetVFBHandles(mainWindow);
			Logger.Log("Leaving ImageViewerVisible");
		}

		/// <summary>
		/// The auto-saver is told about every finished frame. Image A is saved when a slave renders
		/// with render output on, or whenever output after render is set.
		/// </summary>
		public void	PostRenderFrame()
		{
			Root.AutoSaver.FrameComplete();
			if ( (Root.RenderSlaveMode && Root.Settings.outputBackburnerRenders) || Root.Settings.outputAfterRender)	// for local render it is called from SetGeneralSettings
			{
				if (Root.VFB.ImageA!=null)
				{
					Root.VFB.ImageA.SaveToFileAfterRender();
				}
			}
		}

		public void PostRender()
		{
			// A pending temporary history image is closed once rendering stops.
			Root.AutoSaver.RenderStopped();
			if (Root.History.tempImageEntry != null)
				Root.History.CloseImage();
		}

		public void	OnShutdown()
		{
			// History entries are deleted first, while VFB and the managers are still alive, and
			// those objects are disposed afterwards.
			if (Root.Settings.deleteHistoryOnShutdown)
			{
				Root.History.DeleteAllEntries(true);
			}
			DofManager.Dispose();
			GlareManager.Dispose();
			Root.VFB.Dispose();
			Root.AutoSaver.Dispose();
		}

		// ----------- Commands


		public int	Command(int cmdId, int intVal, string strVal)
		{
			return ExternalCommandProcessor.ProcessCommand((ExternalCommandProcessor.CommandID)cmdId, intVal, strVal);
		}
		/// <summary>
		/// The shorter overloads pass 0 for the missing int and null for the missing string.
		/// </summary>
		public int	Command(int cmdId, int intVal)
		{
			return ExternalCommandProcessor.ProcessCommand((ExternalCommandProcessor.CommandID)cmdId, intVal, null);
		}
		public int	Command(int cmdId)
		{
			return ExternalCommandProcessor.ProcessCommand((ExternalCommandProcessor.CommandID)cmdId,0,null);
		}
		/// <summary>
		/// The float, string and color variants rely on ExternalCommandProcessor overloads that
		/// differ by argument and return types.
		/// </summary>
		public float	FloatCommand(int cmdId, float val)
		{
			return ExternalCommandProcessor.ProcessCommand((ExternalCommandProcessor.CommandID)cmdId, val);
		}

		public string StringCommand(int cmdId, int intVal)
		{
			return ExternalCommandProcessor.ProcessCommand((ExternalCommandProcessor.CommandID)cmdId, intVal);
		}
		
		public int	SetColorCommand(int cmdId,float r,float g, float b)
		{
			return ExternalCommandProcessor.ProcessCommand((ExternalCommandProcessor.CommandID)cmdId, r, g, b);
		}

		public float[]	GetColorCommand(int cmdId)
		{
			return ExternalCommandProcessor.ProcessCommand((ExternalCommandProcessor.CommandID)cmdId);
		}
		public static event EventHandler IsRenderingChanged;

		private static bool isRendering;
		public static bool IsRendering
		{
			get
			{
				return isRendering;
			}
			set
			{
				// The event fires only on a real change, so setting the same value twice raises
				// nothing.
				if (isRendering != value)
				{
					isRendering = value;
					if (IsRenderingChanged != null)
					{
						IsRenderingChanged(null, EventArgs.Empty);
					}
				}
			}
		}

		public bool MouseTrackingSupported
		{
			set
			{
				// The toolbar is refreshed only when support actually changes.
				if (value != MouseTracking.Supported)
				{
					MouseTracking.Supported = value;
					Toolbar.Update();
				}
			}
		}

		#endregion

		// utils
		public long	CompareBitmap(string file,int thresh)
		{
			// Returns the largest per-pixel sum of absolute R, G and B differences, from 0 to 765.
			// For example, (10,20,30) against (12,18,35) gives 2+2+5=9. The loops cover the loaded
			// file's dimensions and compare against a copy of the A bitmap.
			long	max=0;
			using(Bitmap	cBmp = new Bitmap(file))
			{
				using(Bitmap rBmp = new Bitmap(VFB.bitmapA))
				{
					for(int y=0;y<cBmp.Height;y++)
					{
						for(int x=0;x<cBmp.Width;x++)
						{
							Color	cc = cBmp.GetPixel(x,y);
							Color	rc = rBmp.GetPixel(x,y);
							int	comp = Math.Abs(cc.R - rc.R);
							comp += Math.Abs(cc.G - rc.G);
							comp += Math.Abs(cc.B - rc.B);

							if (comp > max) max = comp;
						}
					}
				}
			}
			return max;
		}
	
	}
}
