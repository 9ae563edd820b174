// Runs each test in fresh copies of the game, its stand-ins and the host, with fresh data folders, since the
// scripts keep their state in statics.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class Isolated
{
	static readonly string[] own = { "Tests", "Host", "Assembly-CSharp", "Stubs" };
	static bool inside = false;
	static StringWriter log = null;

	/// <summary>Everything the game printed in this test.</summary>
	public static string Log => log.ToString();

	/// <summary>Outside: runs the calling test again in a fresh copy and returns true. Inside that copy: returns false.</summary>
	public static bool Enter(object test, [CallerMemberName] string name = "")
	{
		if (inside)
			return false;
		Run(test, name);
		return true;
	}

	/// <summary>Runs the test's method in a fresh copy of the game with fresh data folders; gives back what it returns.</summary>
	public static object Run(object test, string method, params object[] args)
	{
		string folder = Path.Combine(Path.GetTempPath(), "pirate-tests", Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(folder, "prefs"));
		Environment.SetEnvironmentVariable("PLAYFAB_DATA_PATH", Path.Combine(folder, "server"));
		Environment.SetEnvironmentVariable("PLAYFAB_TIME_SHIFT_HOURS", null);
		Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
		return Again(test, method, args);
	}

	/// <summary>Runs the test's method in a fresh copy of the game that starts from the data folders the last copy left.</summary>
	public static object Again(object test, string method, params object[] args)
	{
		Assembly copy = new Copy().LoadFromAssemblyName(typeof(Isolated).Assembly.GetName());
		Type isolated = copy.GetType(nameof(Isolated));
		isolated.GetField(nameof(inside), BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
		var output = new StringWriter();
		isolated.GetField(nameof(log), BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, output);
		TextWriter console = Console.Out;
		Console.SetOut(output);
		try
		{
			Type type = copy.GetType(test.GetType().FullName);
			return type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(Activator.CreateInstance(type), args);
		}
		catch (TargetInvocationException e)
		{
			console.WriteLine(output.ToString());
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			throw;
		}
		finally
		{
			Console.SetOut(console);
		}
	}

	class Copy : AssemblyLoadContext
	{
		protected override Assembly Load(AssemblyName name) =>
			own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
	}
}
