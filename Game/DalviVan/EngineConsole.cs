/*
 * Implements an on-screen developer console that draws itself with immediate-mode GUI and runs
 * named commands typed into it. OnGUI runs for each GUI event: it handles the show/hide keys, then
 * draws the log and buttons, and routes Enter, Tab and the arrow keys through HandleInput before
 * the text field sees them. The log text, the visibility flag and the command table are static, so
 * Print and RegisterCommand work without an instance and are shared by every instance. Command
 * lines go through ParseArguments into the table, and the delegate receives every token, including
 * the command name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace DalviVan
{
	public class EngineConsole : MonoBehaviour
	{
		/// <summary>
		/// Number of Tab presses in a row that makes autocompletion also print help; typing any
		/// change resets the count.
		/// </summary>
		private const int AUTOCOMPLETION_TAB_HITS_FOR_HELP = 2;
		/// <summary>
		/// Character cap for the log string; CheckHistoryLimit trims from the front once it is
		/// reached.
		/// </summary>
		private const int MAX_HISTORY_SIZE = 16 * 1024;
		
		private static Dictionary<string, EngineConsoleCommandEntry> m_registeredCommands = new Dictionary<string, EngineConsoleCommandEntry>();
		private static bool m_show = false;
		private static bool m_moveCursorToEOL = false;
		private static string m_history = string.Empty;
		private static GUIStyle m_historyTextStyle = null;
		private static Vector2 m_scrollPosition = Vector2.zero;
		private static Vector2 m_textSize = Vector2.zero;
		private static bool m_historyChanged = false;
		
		private float m_opacity = 0.95f;
		private string m_inputText = string.Empty;
		/// <summary>
		/// Counts down with each Tab press and resets to the constant when it reaches zero or the
		/// input text changes.
		/// </summary>
		private int m_autoCompletionTABKeyCounter = AUTOCOMPLETION_TAB_HITS_FOR_HELP;
		private EngineConsoleCommandsHistory m_commandsHistory = new EngineConsoleCommandsHistory();
		
		private Texture2D m_backgroudTexture;
		private Texture2D m_inputTexture;
		
		void Start()
		{
			// Two 2x2 textures filled with one flat colour, using m_opacity as alpha, are
			// stretched over the window and the input box as backgrounds.
			m_backgroudTexture = new Texture2D(2, 2);
			
			m_backgroudTexture.SetPixels(new Color[]
			{
				new Color(0.1f, 0.1f, 0.1f, m_opacity),
				new Color(0.1f, 0.1f, 0.1f, m_opacity),
				new Color(0.1f, 0.1f, 0.1f, m_opacity),
				new Color(0.1f, 0.1f, 0.1f, m_opacity),
				
			} );
			
			// Apply uploads the SetPixels data; until it runs the texture does not show the new
			// colours.
			m_backgroudTexture.Apply();
			
			m_inputTexture = new Texture2D(2, 2);
			
			m_inputTexture.SetPixels(new Color[]
			{
				new Color(0f, 0f, 0f, m_opacity),
				new Color(0f, 0f, 0f, m_opacity),
				new Color(0f, 0f, 0f, m_opacity),
				new Color(0f, 0f, 0f, m_opacity),
			} );
			
			m_inputTexture.Apply();
			
			// Built-in commands are registered here, so they exist only after an instance has
			// started.
			RegisterInternalCommands();
		}
		
		void OnGUI()
		{
			HandleToggleInput();
			
			if (!m_show)
				return;
			
			// Layout example at 1920x1080: the window is 360 tall, the button row sits at y=335,
			// the input box spans from x=35 to 35+1735, and the history frame is 330 tall.
			Rect windowsSize = new Rect(0, 0, Screen.width, Screen.height / 3);
			Rect inputSize = new Rect(35, windowsSize.yMax - 25, Screen.width - 35 - 50 - 50 - 50, 25);
			Rect buttonTabSize = new Rect(0, windowsSize.yMax - 25, 35, 25);
			Rect buttonUpSize = new Rect(Screen.width - (50 + 50 + 50), windowsSize.yMax - 25, 50, 25);
			Rect buttonDownSize = new Rect(Screen.width - (50 + 50), windowsSize.yMax - 25, 50, 25);
			Rect buttonSendSize = new Rect(Screen.width - 50, windowsSize.yMax - 25, 50, 25);
			Rect historyFrameSize = new Rect(windowsSize.xMin, windowsSize.yMin, windowsSize.width, windowsSize.height - 30);
            
            GUI.DrawTexture(windowsSize, m_backgroudTexture);
			GUI.DrawTexture(inputSize, m_inputTexture);
			
			// A history changed by Print is measured here, where GUI.skin may be read, with the same
			// word-wrapped style and width as the label, so the scroll area fits the text.
			if (m_historyChanged)
			{
				m_textSize.x = Screen.width - 20;
				m_textSize.y = GetHistoryLabelStyle().CalcHeight(new GUIContent(m_history), m_textSize.x);
				m_historyChanged = false;
			}
			
			// Keeping the content at least as tall as the frame, with its bottom on the frame's
			// bottom edge and lower-left text alignment, makes a short log sit just above the
			// input box.
			m_textSize.y = Mathf.Max(m_textSize.y, historyFrameSize.height);
			
			Rect historyRectSize = new Rect(historyFrameSize.xMin, historyFrameSize.yMax - m_textSize.y, m_textSize.x, m_textSize.y);
			
			m_scrollPosition = GUI.BeginScrollView(historyFrameSize, m_scrollPosition, historyRectSize, false, true);
			GUI.Label(historyRectSize, m_history, GetHistoryLabelStyle());
			GUI.EndScrollView();
			
			bool tabKeyPressed = GUI.Button(buttonTabSize, "Tab");
			bool sendKeyPressed = GUI.Button(buttonSendSize, "Send");
			bool upButtonPressed = GUI.Button(buttonUpSize, "Up");
			bool downButtonPressed = GUI.Button(buttonDownSize, "Down");
			
			// When HandleInput consumes the event, the text field is skipped for this pass and the
			// event is used up, so Return or Tab does not also reach the field.
			if (!HandleInput(sendKeyPressed, tabKeyPressed, upButtonPressed, downButtonPressed))
			{			
				GUI.SetNextControlName("ConsoleInputTextField");			
				string inputText = GUI.TextField(inputSize, m_inputText);
				
				// Any edit restarts the Tab count, so help appears only after consecutive Tab
				// presses on unchanged text.
				if (inputText != m_inputText)
					m_autoCompletionTABKeyCounter = AUTOCOMPLETION_TAB_HITS_FOR_HELP;
					
				m_inputText = inputText;
				
				GUI.FocusControl("ConsoleInputTextField");
				
				// Text set from code (history or completion) leaves the caret where it was; the
				// TextEditor of the focused control is moved to the end instead, which needs the
				// FocusControl call above.
				if (m_moveCursorToEOL)
				{
					TextEditor editor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
					editor.cursorIndex = m_inputText.Length;
					editor.selectIndex = m_inputText.Length;
					m_moveCursorToEOL = false;
				}
			}
			else
			{
				Event.current.Use();
			}
        }
		
		public void HandleLog(string logString, string stackTrace, LogType type)
        {
			// Each severity except plain Log is wrapped in its own rich-text colour tag, which the
			// history style renders because richText is on.
			switch(type)
			{
				case LogType.Error:
				Print("<color=#FF0000FF>" + logString + "</color>");
				break;
				
				case LogType.Assert:
				Print("<color=#ffaaaaff>" + logString + "</color>");
				break;
				
				case LogType.Warning:
				Print("<color=#ffa500ff>" + logString + "</color>");
				break;
				
				case LogType.Log:
				Print(logString);
				break;
				
				case LogType.Exception:
				Print("<color=#ff00ffff>" + logString + "</color>");
				break;
				
				default:
				break;
			}
        }
		
		private void HandleToggleInput()
		{			
			if (Event.current.type != EventType.KeyDown)
				return;
				
			if (Event.current.type == EventType.KeyDown)
			{
				switch (Event.current.keyCode)
				{
				// F12 both opens and closes the console; Escape only closes it.
				case KeyCode.F12:
					Toggle();
					break;
				case KeyCode.Escape:
					if (m_show)
						Toggle();
					break;
				}
			}
		}
		
		private bool HandleInput(bool sendKeyPressed, bool tabKeyPressed, bool upKeyPressed, bool downKeyPressed)
		{
			// && binds tighter than ||, so each branch fires on a KeyDown of that key or on the
			// matching button press.
			if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Return || sendKeyPressed)
			{
				if (!string.IsNullOrEmpty(m_inputText))
				{
					Print(m_inputText);
					// The typed line is echoed to the log before it runs, so command output
					// appears below it; empty input is consumed without running anything.
					ExecuteCommandLine(m_inputText);
					m_inputText = string.Empty;
				}
				
				return true;
			}
			else if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Tab || tabKeyPressed)
			{
				Autocompletion();
				return true;
			}
			else if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.UpArrow || upKeyPressed)
			{
				m_inputText = m_commandsHistory.GoBackward();
				m_moveCursorToEOL = true;
				return true;
			}
			else if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.DownArrow || downKeyPressed)
			{
				m_inputText = m_commandsHistory.GoForward();
				m_moveCursorToEOL = true;
				return true;
			}
			
			return false;
		}
		
		private void ExecuteCommandLine(string commandLine)
		{
			// Every submitted line is pushed to history, including unknown commands and lines that
			// parse to no tokens.
			m_commandsHistory.PushCommand(commandLine);
			
			string[] args = ParseArguments(commandLine);
			
			if (args == null || args.Length == 0)
				return;
			
			if (!m_registeredCommands.ContainsKey(args[0]))
			{
				Print("<color=#FF0000FF>Invalid command.</color>");
				return;
			}
			
			Debug.Log("Executing commandline: " + commandLine);
			
			// The delegate receives all tokens, so its first argument is args[1].
			m_registeredCommands[args[0]].Delegate(args);
		}
		
		private void Autocompletion()
		{
			// With empty input, Tab only counts; the second press lists every command.
			if (string.IsNullOrEmpty(m_inputText))
			{
				--m_autoCompletionTABKeyCounter;
				
				if (m_autoCompletionTABKeyCounter <= 0)
				{
					ListAllCommands();
					m_autoCompletionTABKeyCounter = AUTOCOMPLETION_TAB_HITS_FOR_HELP;
				}
				
				return;
			}
			
			string[] matchedCommands = FindCommandsByPrefix(m_inputText);
			string commandPrefix = FindCommonPrefix(matchedCommands);
			
			if (string.IsNullOrEmpty(commandPrefix))
				return;
				
			// Example: "r_" matching "r_dumpTextures" and "r_draw" becomes "r_d"; the next Tab
			// then prints both names.
			m_inputText = commandPrefix;
			m_moveCursorToEOL = true;
			
			--m_autoCompletionTABKeyCounter;
			
			if (m_autoCompletionTABKeyCounter <= 0)
			{
				if (matchedCommands.Length > 1)
				{
					Print("<b><color=#ffa500ff>Commands List:</color></b>");
					
					foreach (string matchedCommand in matchedCommands)
						Print("\t" + matchedCommand);
				}
				
				// The help text is shown only when the completed text is exactly a registered
				// command name.
				if (m_registeredCommands.ContainsKey(m_inputText))
				{
					Print("<b><color=#ffa500ff>Command: </color>" + m_inputText + "</b>");
					m_registeredCommands[m_inputText].PrintInfo();
				}
				
				m_autoCompletionTABKeyCounter = AUTOCOMPLETION_TAB_HITS_FOR_HELP;
			}
		}
		
		private string[] FindCommandsByPrefix(string prefix)
		{
			List<string> matchedCommands = new List<string>();
			
			foreach (KeyValuePair<string, EngineConsoleCommandEntry> command in m_registeredCommands)
				if (command.Key.StartsWith(prefix))
					matchedCommands.Add(command.Key);
					
			return matchedCommands.ToArray();
		}
		
		/// <summary>
		/// Walks the first name one character at a time and stops at the first position where
		/// another name is shorter or differs; an empty array gives an empty string.
		/// </summary>
		private string FindCommonPrefix(string[] commands)
		{
			string commonPrefix = string.Empty;
			int prefixIndex = 0;
			
			while (commands.Length > 0)
			{
				bool prefixFound = true;
				
				if (prefixIndex >= commands[0].Length)
					break;
				
				char prefixChar = commands[0][prefixIndex];
					
				for (int commandIndex = 1; commandIndex < commands.Length; ++commandIndex)
				{
					if (prefixIndex >= commands[commandIndex].Length || commands[commandIndex][prefixIndex] != prefixChar)
					{
						prefixFound = false;
						break;
					}
				}
				
				if (prefixFound)
				{
					commonPrefix += commands[0][prefixIndex];
				}
				else
				{
					break;
				}
				
				++prefixIndex;
			}
			
			return commonPrefix;
		}
		
		private static void ListAllCommands()
		{
			Print("<b><color=#ffa500ff>Commands List:</color></b>");
			
			foreach (KeyValuePair<string, EngineConsoleCommandEntry> command in m_registeredCommands)
				Print("\t" + command.Key);
		}
		
		/// <summary>
		/// Cuts at the first newline at or after the overflow point, so whole lines are dropped; if
		/// there is no such newline, the whole log is removed.
		/// </summary>
		private static void CheckHistoryLimit()
		{
			if (m_history.Length < MAX_HISTORY_SIZE)
				return;
			
			int position = m_history.Length - MAX_HISTORY_SIZE;
				
			while (position < m_history.Length && m_history[position] != '\n')
				++position;
				
			m_history = m_history.Remove(0, position);
		}
		
		/// <summary>
		/// Built lazily because GUI.skin is read only when the style is first needed.
		/// </summary>
		private static GUIStyle GetHistoryLabelStyle()
		{
			if (m_historyTextStyle == null)
			{
				m_historyTextStyle = new GUIStyle(GUI.skin.label);
				m_historyTextStyle.alignment = TextAnchor.LowerLeft;
				m_historyTextStyle.richText = true;
				m_historyTextStyle.wordWrap = true;
				m_historyTextStyle.normal.textColor = Color.white;
			}
			
			return m_historyTextStyle;
		}
		
		public static void Toggle()
		{
			m_show = !m_show;
		}		
		
		/// <summary>
		/// Spaces outside double quotes become newlines, and the string is split on them; for
		/// example, say "hello world" x gives say, hello world and x.
		/// </summary>
		public static string[] ParseArguments(string commandLine)
		{
			char[] characters = commandLine.ToCharArray();
			bool isInString = false;
			
			for (int characterIndex = 0; characterIndex < characters.Length; ++characterIndex)
			{
				if (characters[characterIndex] == '\"')
					isInString = !isInString;
				
				if (!isInString && characters[characterIndex] == ' ')
					characters[characterIndex] = '\n';
			}
			
			List<string> arguments = new List<string>(new string(characters).Split(new char[]{'\n'}));
			
			// Empty pieces from repeated spaces are removed, and one leading and one trailing
			// quote are stripped from each token.
			for (int argumentIndex = 0; argumentIndex < arguments.Count;)
			{
				if (string.IsNullOrEmpty(arguments[argumentIndex]))
				{
					arguments.RemoveAt(argumentIndex);
					continue;
				}
				
				if (arguments[argumentIndex][0] == '\"')
					arguments[argumentIndex] = arguments[argumentIndex].Substring(1);
			
				if (arguments[argumentIndex][arguments[argumentIndex].Length - 1] == '\"')
					arguments[argumentIndex] = arguments[argumentIndex].Substring(0, arguments[argumentIndex].Length - 1);
				
				arguments[argumentIndex] = arguments[argumentIndex].Trim();
				++argumentIndex;
			}
			
			return arguments.ToArray();
		}
		
		public static void Print(string text)
		{
			// Each entry starts with a newline, so the log begins with an empty line.
			m_history += "\n" + text;
			CheckHistoryLimit();
			m_historyChanged = true;
			
			// The scroll view clamps this huge value to the bottom, so the newest line is visible.
			m_scrollPosition.y = float.MaxValue;
		}
		
		public static void RegisterCommand(string commandName, EngineConsoleCommandDelegate commandDelegate, string description)
		{
			// The indexer replaces any existing entry with the same name instead of throwing.
			m_registeredCommands[commandName] = new EngineConsoleCommandEntry { Delegate = commandDelegate, Description = description };
		}
		
		public static void UnregisterCommand(string commandName)
		{
			if (m_registeredCommands.ContainsKey(commandName))
				m_registeredCommands.Remove(commandName);
		}
		
		private void RegisterInternalCommands()
		{
			string helpCommand = "help";
			EngineConsoleCommandDelegate helpCommandDelegate = (string[] args) =>
			{
				// "help clear" prints that command's description; no argument or an unknown name
				// lists every command.
				if (args.Length > 1 && m_registeredCommands.ContainsKey(args[1]))
				{
					Print("Command: " + args[1]);
					Print("Description: " + m_registeredCommands[args[1]].Description);
				}
				else
				{
					ListAllCommands();
				}
			};
			
			RegisterCommand(helpCommand, helpCommandDelegate, "List all commands or help for specific command");
			
			string clearCommand = "clear";
			EngineConsoleCommandDelegate clearCommandDelegate = (string[] args) =>
			{
				// Only the text is emptied; the measured height stays until the next Print.
				m_history = string.Empty;
			};
			
			RegisterCommand(clearCommand, clearCommandDelegate, "Clear console history");
			
			string dumpTexturesCommand = "r_dumpTextures";
			EngineConsoleCommandDelegate dumpTexturesCommandDelegate = (string[] args) =>
			{
				float sizeLimit = 0.0f;
				// If the argument does not parse, TryParse leaves the limit at 0, the same as
				// giving no argument.
				if (args.Length > 1) float.TryParse(args[1], out sizeLimit);
				ResourceDebugger.DumpTextures(sizeLimit);
			};
			
			RegisterCommand(dumpTexturesCommand, dumpTexturesCommandDelegate, "Dump info about textures used in game.\nUsage:\n\tr_dumpTextures\n\tr_dumpTextures <minMemoryUsageInMB>\n\tr_dumpTextures 1.2");
		}
	}
}
