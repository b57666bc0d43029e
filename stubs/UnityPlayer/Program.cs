// Stand-in for Unity's player: boots scene 0 of the build's scene list and runs frames, driven by commands on standard input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	const float FrameTime = 1f / 60f;

	public static int Main(string[] args)
	{
		// Unlike Unity's player, which reads its arguments as options, this one reads the first
		// argument as the number of seconds to keep running after standard input ends.
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 0f;
		SceneManager.LoadScene(0);
		Run(0.1f);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0)
				continue;
			string[] parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			string command = parts[0];
			string rest = line.Substring(command.Length).Trim();
			if (command == "quit")
				return Quit();
			try
			{
				switch (command)
				{
					case "wait": Run(float.Parse(parts[1], CultureInfo.InvariantCulture)); break;
					case "click": Click(Find(rest)); break;
					case "type": Type(Find(parts[1]), parts.Length > 2 ? parts[2] : ""); break;
					case "show": Show(rest.Length > 0 ? Find(rest) : null); break;
					default: Console.WriteLine("unknown command: " + command); break;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("error: " + e.Message);
			}
		}
		Run(seconds);
		return Quit();
	}

	static int Quit()
	{
		EngineLoop.Quit();
		return 0;
	}

	// Runs frames of fixed game time, paced to real time so that the server's replies arrive as they would.
	static void Run(float seconds)
	{
		var clock = Stopwatch.StartNew();
		// The given seconds become a fixed number of frames, at least one, so 0.1 gives 6 frames.
		// Unity's player instead keeps running frames until it quits and times each frame by the
		// clock.
		int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
		for (int i = 0; i < frames; i++)
		{
			EngineLoop.Step();
			int ahead = (int)((i + 1) * FrameTime * 1000f - clock.ElapsedMilliseconds);
			if (ahead > 0)
				Thread.Sleep(ahead);
		}
	}

	static IEnumerable<GameObject> Roots() => EngineLoop.Roots().Where(g => g != null && g.activeInHierarchy);

	static IEnumerable<Transform> Walk(Transform t)
	{
		yield return t;
		foreach (Transform child in t)
			if (Shown(child))
				foreach (var d in Walk(child))
					yield return d;
	}

	// Active and not hidden by a switched-off Canvas or a see-through CanvasGroup (how screens and panels hide).
	static bool Shown(Transform t)
	{
		var canvas = t.GetComponent<Canvas>();
		var group = t.GetComponent<CanvasGroup>();
		return t.gameObject.activeSelf && (canvas == null || canvas.enabled) && (group == null || group.alpha > 0f);
	}

	static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

	// A shown GameObject at that hierarchy path (from a root, or ending the path of one), or with that unique name;
	// a trailing " #n" picks the n-th of several matches (pooled rows share one name).
	static GameObject Find(string path)
	{
		int pick = 0;
		int hash = path.LastIndexOf(" #", StringComparison.Ordinal);
		if (hash > 0 && int.TryParse(path.Substring(hash + 2), out pick))
			path = path.Substring(0, hash);
		var all = Roots().SelectMany(r => Walk(r.transform)).ToList();
		var match = all.Where(t => PathOf(t) == path).ToList();
		if (match.Count == 0)
			match = all.Where(t => PathOf(t).EndsWith("/" + path)).ToList();
		if (match.Count == 0)
			throw new Exception("nothing shown at " + path);
		if (pick > 0)
			return pick <= match.Count ? match[pick - 1].gameObject : throw new Exception("only " + match.Count + " shown at " + path);
		if (match.Count > 1)
			throw new Exception(path + " is not unique (add #n): " + string.Join(", ", match.Select(PathOf)));
		return match[0].gameObject;
	}

	static void Click(GameObject target)
	{
		var toggle = target.GetComponent<Toggle>();
		var button = target.GetComponent<Button>();
		var uiSwitch = target.GetComponent<UIWidgets.Switch>();
		var click = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
		// The click goes straight to the target's component instead of through an EventSystem
		// raycast as in Unity, so a control covered by another one still receives it. When one
		// object has several of these components, the Button is clicked ahead of a Toggle or
		// Switch.
		if (button != null && button.IsInteractable())
			button.OnPointerClick(click);
		else if (toggle != null && toggle.IsInteractable())
			toggle.OnPointerClick(click);
		else if (uiSwitch != null && uiSwitch.IsInteractable())
			uiSwitch.OnPointerClick(click);
		else
			throw new Exception(target.name + " has no interactable Button, Toggle or Switch");
		Run(FrameTime);
	}

	static void Type(GameObject target, string text)
	{
		var tmp = target.GetComponent<TMPro.TMP_InputField>();
		var legacy = target.GetComponent<InputField>();
		var slider = target.GetComponent<Slider>();
		var dropdown = target.GetComponent<Dropdown>();
		var calendar = target.GetComponent<UIWidgets.Calendar>();
		if (tmp != null)
		{
			tmp.text = text;
			tmp.onEndEdit.Invoke(text);
		}
		else if (legacy != null)
		{
			legacy.text = text;
			legacy.onEndEdit.Invoke(text);
		}
		else if (slider != null)
			slider.value = float.Parse(text, CultureInfo.InvariantCulture); // as dragged: clamped, raises onValueChanged
		else if (dropdown != null)
		{
			int option = dropdown.options.FindIndex(o => o.text == text);
			dropdown.value = option >= 0 ? option : throw new Exception("no option " + text + " in " + target.name);
		}
		else if (calendar != null)
			calendar.Date = DateTime.ParseExact(text, calendar.Format, CultureInfo.InvariantCulture); // as a day is picked
		else
			throw new Exception(target.name + " has no input field, slider, dropdown or calendar");
		Run(FrameTime);
	}

	static void Show(GameObject under)
	{
		var output = new StringBuilder();
		foreach (var root in under != null ? new[] { under } : Roots())
			Print(root.transform, 0, output);
		Console.Write(output.ToString());
	}

	static void Print(Transform t, int depth, StringBuilder output)
	{
		output.Append(' ', depth * 2).Append(t.name);
		if (t.GetComponent<Button>() != null) output.Append(" [button]");
		var toggle = t.GetComponent<Toggle>();
		if (toggle != null) output.Append(toggle.isOn ? " [x]" : " [ ]");
		var uiSwitch = t.GetComponent<UIWidgets.Switch>();
		if (uiSwitch != null) output.Append(uiSwitch.IsOn ? " [x]" : " [ ]");
		var tmpInput = t.GetComponent<TMPro.TMP_InputField>();
		if (tmpInput != null) output.Append(" [input] \"").Append(tmpInput.text).Append('"');
		var dropdown = t.GetComponent<Dropdown>();
		if (dropdown != null) output.Append(" [dropdown] ").Append(string.Join(" | ", dropdown.options.Select((o, i) => i == dropdown.value ? "[" + o.text + "]" : o.text)));
		var calendar = t.GetComponent<UIWidgets.Calendar>();
		if (calendar != null) output.Append(" [calendar] ").Append(calendar.currentDate);
		var tmp = t.GetComponent<TMPro.TMP_Text>();
		if (tmp != null && !string.IsNullOrEmpty(tmp.text)) output.Append(": \"").Append(tmp.text).Append('"');
		var text = t.GetComponent<Text>();
		if (text != null && !string.IsNullOrEmpty(text.text)) output.Append(": \"").Append(text.text).Append('"');
		output.Append('\n');
		foreach (Transform child in t)
			if (Shown(child))
				Print(child, depth + 1, output);
	}
}
