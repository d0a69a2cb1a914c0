// Retargets SQLiteProviderManifest's call of SQLiteConnection.ParseConnectionString(string,bool,bool)
// to the (string,bool,bool,bool) form that System.Data.SQLite 2.0.4 has: usage PatchSqliteLinq in.dll out.dll
using System;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

static class PatchSqliteLinq
{
	static int Main(string[] args)
	{
		// Immediate reading loads the whole module before it is changed and written out.
		var module = ModuleDefinition.ReadModule(args[0], new ReaderParameters { ReadingMode = ReadingMode.Immediate });
		var method = module.GetType("System.Data.SQLite.Linq.SQLiteProviderManifest").Methods.First(m => m.Name == "ParseProviderManifestToken");
		var il = method.Body.GetILProcessor();
		// Only three-argument calls of ParseConnectionString are picked, so running the tool on an
		// already patched file finds none.
		var calls = method.Body.Instructions.Where(i => i.OpCode == OpCodes.Call && ((MethodReference)i.Operand).Name == "ParseConnectionString"
			&& ((MethodReference)i.Operand).Parameters.Count == 3).ToList();
		foreach (var call in calls)
		{
			var old = (MethodReference)call.Operand;
			// The new reference keeps the name, return type, declaring type and instance flag,
			// copies the parameter types, and then gets one added bool.
			var target = new MethodReference(old.Name, old.ReturnType, old.DeclaringType) { HasThis = old.HasThis };
			foreach (var p in old.Parameters)
				target.Parameters.Add(new ParameterDefinition(p.ParameterType));
			target.Parameters.Add(new ParameterDefinition(module.TypeSystem.Boolean));
			// Arguments are pushed left to right, so a 0 pushed just before the call becomes the
			// added last argument, passing false.
			il.InsertBefore(call, il.Create(OpCodes.Ldc_I4_0));
			call.Operand = target;
		}
		module.Write(args[1]);
		Console.WriteLine("Patched {0} call(s) into {1}", calls.Count, args[1]);
		// Exit code 1 reports that no call matched.
		return calls.Count > 0 ? 0 : 1;
	}
}
