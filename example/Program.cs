using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using VFBPlus2;

namespace HostExample
{
	/// <summary>
	/// The host's part only: its main window, frame-buffer windows laid out as the plug-in reads
	/// them, Root.Initialize, the Root object, and one host call per line of standard input.
	/// </summary>
	static class Program
	{
		[DllImport("libuser32.so")]
		static extern void StandInSetClassName(IntPtr hwnd, string name);
		[DllImport("libuser32.so")]
		static extern IntPtr SendMessageW(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);
		[DllImport("VFBPlus2.dlx")]
		static extern int GrabViewport();
		[DllImport("VFBPlus2.dlx")]
		static extern void SetResolveCallback(Action cb);
		[DllImport("VFBPlus2.dlx")]
		static extern void InvokeEditRegion();
		[DllImport("VFBPlus2.dlx")]
		static extern void SetGrabCallback(Action cb);
		[DllImport("VFBPlus2.dlx")]
		static extern void SetButtonCheckedCallback(ButtonChecked cb);
		[DllImport("VFBPlus2.dlx")]
		static extern void SetActiveCamera(string name, int nodeHandle);

		delegate int ButtonChecked(IntPtr button);

		static Form main;
		static Root root;
		static readonly List<Control> toolbars = new List<Control>(), imageWindows = new List<Control>();
		static readonly Dictionary<RendererType, string[]> rendererValues = new Dictionary<RendererType, string[]>();
		static readonly Action resolve = Resolve;
		// The host's script adds a grab to the history once the host has grabbed it.
		static readonly Action grabbed = () => Root.History.AddViewportGrab("scene.max");
		static readonly ButtonChecked buttonChecked = b => Control.FromHandle(b) is CheckBox c && c.Checked ? 1 : 0;

		static readonly Dictionary<string, Func<string>> getters = new Dictionary<string, Func<string>>
		{
			{ "cc", () => root.GetCurrentCCString() },
			{ "views", () => root.GetColorInfoByViewContainerString() },
			{ "stamp", () => root.GetCurrentStamperString() },
			{ "farm", () => root.GetBackburnerOutputSettings() },
		};

		static readonly Dictionary<string, Action<string>> setters = new Dictionary<string, Action<string>>
		{
			{ "cc", s => root.SetCurrentCCString(s) },
			{ "views", s => root.SetColorInfoByViewContainserString(s) },
			{ "stamp", s => root.SetCurrentStamperString(s) },
			{ "farm", s => root.SetBackburnerOutputSettings(s) },
		};

		// One host call per line: the first word picks the call, the rest are its arguments.
		static readonly Dictionary<string, Func<string[], object>> calls = new Dictionary<string, Func<string[], object>>
		{
			{ "window", a => { root.ImageViewerVisible(NewFrameBuffer()); return "attached"; } },
			{ "click", a => Click(toolbars[I(a[1])], I(a[2]), I(a[3])) },
			{ "wheel", a => Wheel(imageWindows[I(a[1])], I(a[2]), I(a[3]), I(a[4])) },
			{ "get", a => getters[a[1]]() },
			{ "set", a => { setters[a[1]](string.Join(" ", a, 2, a.Length - 2)); return "ok"; } },
			{ "command", a => a.Length > 3 ? root.Command(I(a[1]), I(a[2]), string.Join(" ", a, 3, a.Length - 3))
				: a.Length > 2 ? root.Command(I(a[1]), I(a[2])) : root.Command(I(a[1])) },
			{ "float", a => root.FloatCommand(I(a[1]), float.Parse(a[2])) },
			{ "string", a => root.StringCommand(I(a[1]), I(a[2])) },
			{ "frame", a => { root.SetFrame(I(a[1])); return "ok"; } },
			{ "setcolor", a => root.SetColorCommand(I(a[1]), float.Parse(a[2]), float.Parse(a[3]), float.Parse(a[4])) },
			{ "getcolor", a => string.Join(" ", root.GetColorCommand(I(a[1]))) },
			{ "renderer", a => AddRenderer(a[1], a.Length > 2 ? a[2] : "") },
			{ "render", a => { Root.History.AddLiveEntry("scene.max", a.Length > 1 ? Root.History.Renderers[I(a[1])] : null, null); return Root.History.Count; } },
			{ "renderframe", a => { root.PostRenderFrame(); return "ok"; } },
			{ "renderend", a => { root.PostRender(); return "ok"; } },
			{ "bake", a => { Root.History.AddLiveBake("scene.max", a.Length > 1 ? Root.History.Renderers[I(a[1])] : null, null); return "ok"; } },
			{ "bakeclose", a => { Root.History.CloseImage(); return "ok"; } },
			{ "grab", a => { GrabViewport(); return Root.History.Count; } },
			{ "camera", a => { SetActiveCamera(a[1], I(a[2])); return "ok"; } },
			{ "bitmap", a => Root.History.AddMaxscriptBitmap() },
			{ "returnfromdock", a => { Root.FilmStripHostForm.ReturnFromDock(); return "ok"; } },
			{ "seta", a => { Root.History.SetA(I(a[1])); return "ok"; } },
			{ "setb", a => { Root.History.SetB(I(a[1])); return "ok"; } },
			{ "tracking", a => { root.MouseTrackingSupported = a[1] == "1"; return "ok"; } },
			{ "region", a => { InvokeEditRegion(); return "ok"; } },
			{ "maxinfo", a => { Root.SystemInfo.SetMaxInfo(a[1], a[2], a[3]); return "ok"; } },
			{ "shutdown", a => { root.OnShutdown(); Application.Exit(); return "ok"; } },
		};

		static int I(string s) { return int.Parse(s); }

		// "a=1,b=2": the renderer's property names, and the values the host gives for them.
		static object AddRenderer(string name, string props)
		{
			string[] pairs = props.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			int id = Root.History.Renderers.Count;
			Root.History.AddRenderer(id, name, string.Join(",", Array.ConvertAll(pairs, p => p.Split('=')[0])));
			rendererValues[Root.History.Renderers[id]] = Array.ConvertAll(pairs, p => p.Contains("=") ? p.Split('=')[1] : "");
			return id;
		}

		// The host's answer to ResolveStamperParameters: the asked values of the asking entry.
		static void Resolve()
		{
			foreach (ImageEntry e in Root.History.Images)
				if (e.requestedProperties != null)
					foreach (int i in e.requestedProperties)
						e.RendererValues[i] = rendererValues[e.Renderer][i];
		}

		[STAThread]
		static void Main()
		{
			main = new Form { Text = "Host", StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 560, 300, 200) };
			main.Show();
			Print("Initialize", Root.Initialize(main.Handle, false));
			Root.SystemInfo.SetMaxInfo("16 GB", "2024", "26000");
			SetResolveCallback(resolve);
			SetGrabCallback(grabbed);
			SetButtonCheckedCallback(buttonChecked);
			root = new Root();
			root.ImageViewerVisible(NewFrameBuffer());
			Print("ImageViewerVisible", "attached");
			new Thread(ReadLines) { IsBackground = true }.Start();
			Application.Run(main);
		}

		/// <summary>
		/// A frame-buffer window; its children in z-order: [0] image window, [1] rollout B,
		/// [2] rollout A, [3] toolbar window with the host's twelve buttons.
		/// </summary>
		static IntPtr NewFrameBuffer()
		{
			int n = toolbars.Count;
			Form fb = new Form { Text = "Frame buffer " + n, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(640 * n, 0, 620, 540) };
			Panel toolbar = new Panel { Bounds = new Rectangle(0, 0, 620, 32) };
			for (int i = 0; i < 12; i++)
			{
				// The overlay and UI buttons are check buttons: a click flips their state.
				ButtonBase b = i < 10 ? new Button() : (ButtonBase)new CheckBox { Appearance = Appearance.Button };
				b.Bounds = new Rectangle(4 + 26 * i, 4, 24, 24);
				b.Text = i.ToString();
				string name = i == 10 ? "show overlays" : i == 11 ? "show UI" : "button " + i;
				b.Click += (s, e) => Print("host", name + " pressed");
				toolbar.Controls.Add(b);
			}
			Control rolloutA = new Panel { Bounds = new Rectangle(0, 32, 200, 40), BackColor = Color.DarkKhaki };
			Control rolloutB = new Panel { Bounds = new Rectangle(420, 32, 200, 40), BackColor = Color.DarkSeaGreen };
			Control image = new Panel { Bounds = new Rectangle(0, 72, 620, 468), BackColor = Color.DimGray };
			fb.Controls.AddRange(new Control[] { image, rolloutB, rolloutA, toolbar });
			fb.Show(main);
			foreach (Control b in toolbar.Controls)
				StandInSetClassName(b.Handle, "CustButton");
			toolbars.Add(toolbar);
			imageWindows.Add(image);
			return fb.Handle;
		}

		// The user's click at a point of frame-buffer window N's toolbar.
		static string Click(Control toolbar, int x, int y)
		{
			IntPtr lParam = new IntPtr((y << 16) | x);
			// the pointer is where the user clicks: the toolbar polls it while a button is held
			Cursor.Position = toolbar.PointToScreen(new Point(x, y));
			SendMessageW(toolbar.Handle, 0x201, new IntPtr(1), lParam);
			SendMessageW(toolbar.Handle, 0x202, IntPtr.Zero, lParam);
			return "clicked";
		}

		// The user's mouse wheel (DELTA, 120 a notch) at a point of frame-buffer window N's image
		// window: Mono gives X's wheel only to a focused window, which the host's never is.
		static string Wheel(Control image, int x, int y, int delta)
		{
			Point p = image.PointToScreen(new Point(x, y));
			Type xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
			xplat.GetMethod("SendMessage", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(IntPtr), xplat.Assembly.GetType("System.Windows.Forms.Msg"), typeof(IntPtr), typeof(IntPtr) }, null)
				.Invoke(null, new object[] { image.Handle, 0x20A, new IntPtr(delta << 16), new IntPtr((p.Y << 16) | p.X) });
			return "wheeled";
		}

		static void ReadLines()
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] a = line.Trim().Split(' ');
				if (a[0].Length > 0)
					main.Invoke((Action)(() => Call(a)));
			}
		}

		static void Call(string[] a)
		{
			try
			{
				Print(a[0], calls[a[0]](a));
			}
			catch (Exception e)
			{
				Print(a[0], "error: " + e.Message);
			}
		}

		static void Print(string call, object result)
		{
			Console.WriteLine(call + ": " + result);
			Console.Out.Flush();
		}
	}
}
