/*
 * Drives EngineConsole with simulated key presses and engine steps. The constructor leaves one
 * console, clears its static shown flag, registers an "echo" command that records its arguments in
 * m_calls, and presses F12 to open the console. Dispose presses Escape, unregisters echo and
 * destroys the object. The tests read the console's private static history to check help output.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DalviVan;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class EngineConsoleTests : IDisposable
	{
		readonly List<string[]> m_calls = new List<string[]>();
		readonly GameObject m_console = new GameObject("Console");

		public EngineConsoleTests()
		{
			// one console at a time: the game's own (GameManager.CreateConsole) would toggle it too
			foreach (EngineConsole other in UnityEngine.Object.FindObjectsOfType<EngineConsole>())
				UnityEngine.Object.DestroyImmediate(other.gameObject);
			// m_show is static, so it keeps its value from an earlier test; clearing it makes the
			// F12 press open the console.
			typeof(EngineConsole).GetField("m_show", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			m_console.AddComponent<EngineConsole>();
			EngineLoop.Step();
			EngineConsole.RegisterCommand("echo", args => m_calls.Add(args), "Echoes its arguments");
			Input.PressKey(KeyCode.F12);
			EngineLoop.Step();
		}

		public void Dispose()
		{
			Input.PressKey(KeyCode.Escape);
			EngineLoop.Step();
			EngineConsole.UnregisterCommand("echo");
			UnityEngine.Object.DestroyImmediate(m_console);
		}

		/// <summary>
		/// A single step after Return lets the console handle the typed line.
		/// </summary>
		static void Enter(string line)
		{
			Input.TypeText(line);
			Input.PressKey(KeyCode.Return);
			EngineLoop.Step();
		}

		static string Log()
		{
			return (string)typeof(EngineConsole).GetField("m_history", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		}

		[Fact]
		public void TypedLineReachesTheCommandWithItsArguments()
		{
			Enter("echo one \"two three\"  four");

			Assert.Single(m_calls);
			// The quotes keep "two three" as one argument, the double space adds no empty
			// argument, and the command name comes first.
			Assert.Equal(new[] { "echo", "one", "two three", "four" }, m_calls[0]);
		}

		[Fact]
		public void HelpListsTheCommandsAndDescribesOne()
		{
			Enter("help");
			Assert.Contains("\techo", Log());
			Assert.Contains("\tclear", Log());

			Enter("help echo");
			Assert.EndsWith("Command: echo\nDescription: Echoes its arguments", Log());

			Enter("nosuchcommand");
			Assert.EndsWith("Invalid command.</color>", Log());
		}

		[Fact]
		public void HistoryRecallsEarlierLines()
		{
			Enter("echo first");
			Enter("echo second");

			// Up, Up reaches "echo first", Down returns to "echo second", and Up goes back to
			// "echo first", which the one Return runs.
			Input.PressKey(KeyCode.UpArrow);
			Input.PressKey(KeyCode.UpArrow);
			Input.PressKey(KeyCode.DownArrow);
			Input.PressKey(KeyCode.UpArrow);
			Input.PressKey(KeyCode.Return);
			EngineLoop.Step();

			Assert.Equal(3, m_calls.Count);
			Assert.Equal(new[] { "echo", "first" }, m_calls[2]);
		}

		[Fact]
		public void ClosedConsoleIgnoresTyping()
		{
			// A second F12 closes the console, so the typed line never reaches echo.
			Input.PressKey(KeyCode.F12);
			EngineLoop.Step();
			Enter("echo hidden");

			Assert.Empty(m_calls);
		}
	}
}
