using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Briteto.Tests
{
	// Each test starts on an empty engine with its own persistent data folder; the engine is static, so tests run one at a time.
	public abstract class EngineTest : IDisposable
	{
		/// <summary>
		/// A fresh folder for each test instance.
		/// </summary>
		protected readonly string PersistentPath = Path.Combine(Path.GetTempPath(), "briteto-tests-" + Guid.NewGuid().ToString("N"));

		// GameConstants keeps the persistent path it first saw for the profiles it saves, so a later test's saves land in an
		// earlier test's folder: each test starts with those folders gone.
		static readonly List<string> earlierPaths = new List<string>();

		protected EngineTest()
		{
			// DirectoryNotFoundException is an IOException, so a folder Dispose already removed is
			// passed over.
			foreach (var earlier in earlierPaths)
				try { Directory.Delete(earlier, true); } catch (IOException) { }
			earlierPaths.Add(PersistentPath);
			Directory.CreateDirectory(PersistentPath);
			Environment.SetEnvironmentVariable("BRITETO_PERSISTENT_PATH", PersistentPath);
			// CallerFilePath gives this file's path at compile time, so the data folder is found
			// from the source tree whatever the working directory.
			Environment.SetEnvironmentVariable("BRITETO_DATA_PATH", Path.GetFullPath(Path.Combine(Path.GetDirectoryName(SourceFile()), "../../src/Assets")));
			EngineLoop.Reset();
		}

		static string SourceFile([CallerFilePath] string path = "") => path;

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			try { Directory.Delete(PersistentPath, true); } catch (IOException) { }
		}

		protected static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
				EngineLoop.Step();
		}

		// Steps frames until the condition holds, giving the server's replies real time to arrive.
		protected static void StepUntil(Func<bool> condition, float seconds = 10f)
		{
			var deadline = DateTime.UtcNow.AddSeconds(seconds);
			while (!condition())
			{
				// Fails the test at the deadline rather than looping forever.
				Assert.True(DateTime.UtcNow < deadline, "condition not met in time");
				EngineLoop.Step();
				// Lets wall-clock time pass between frames.
				System.Threading.Thread.Sleep(1);
			}
		}
	}
}
