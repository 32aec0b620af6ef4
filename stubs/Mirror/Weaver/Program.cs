// Stand-in for Mirror's code weaver (the library cannot be had here): every [Command], [ClientRpc] and [TargetRpc]
// method of a compiled assembly first hands its call to Mirror.RemoteCalls.Intercept, and runs its own body only when
// Intercept returns false. The assembly (and its portable pdb, if beside it) is rewritten in place.
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

namespace Weaver
{
    public static class Program
    {
        static readonly string[] remoteAttributes = { "Mirror.CommandAttribute", "Mirror.ClientRpcAttribute", "Mirror.TargetRpcAttribute" };

        /// <summary>
        /// Weaver ASSEMBLY [REFERENCE_DIRECTORY...]: weaves the assembly in place and prints how many methods it wove. The
        /// directories hold the assemblies it references, which writing it may need to look into (an enum's underlying type).
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Weaver <assembly.dll> [reference directory...]");
                return 2;
            }
            string assemblyPath = args[0];
            string pdbPath = Path.ChangeExtension(assemblyPath, ".pdb");
            bool hasPdb = File.Exists(pdbPath);

            using var resolver = new DefaultAssemblyResolver();
            foreach (string directory in args.Skip(1)) resolver.AddSearchDirectory(directory);
            // Read and written through memory, so that the files are written over only when weaving went through.
            var readerParameters = new ReaderParameters { AssemblyResolver = resolver, ReadSymbols = hasPdb };
            var writerParameters = new WriterParameters { WriteSymbols = hasPdb };
            var pdb = new MemoryStream();
            if (hasPdb)
            {
                readerParameters.SymbolReaderProvider = new PortablePdbReaderProvider();
                readerParameters.SymbolStream = new MemoryStream(File.ReadAllBytes(pdbPath));
                writerParameters.SymbolWriterProvider = new PortablePdbWriterProvider();
                writerParameters.SymbolStream = pdb;
            }
            using var module = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(assemblyPath)), readerParameters);
            int woven = Weave(module);
            if (woven > 0)
            {
                var assembly = new MemoryStream();
                module.Write(assembly, writerParameters);
                File.WriteAllBytes(assemblyPath, assembly.ToArray());
                if (hasPdb) File.WriteAllBytes(pdbPath, pdb.ToArray());
            }
            Console.WriteLine($"Weaver: {woven} method(s) woven in {Path.GetFileName(assemblyPath)}");
            return 0;
        }

        /// <summary>Weaves every remote method of the module not woven yet; returns how many it wove.</summary>
        static int Weave(ModuleDefinition module)
        {
            MethodReference intercept = null;
            int woven = 0;
            foreach (TypeDefinition type in module.GetTypes())
                foreach (MethodDefinition method in type.Methods)
                {
                    if (!method.HasBody || !IsRemote(method) || IsWoven(method)) continue;
                    intercept ??= InterceptReference(module);
                    Weave(method, intercept);
                    woven++;
                }
            return woven;
        }

        static bool IsRemote(MethodDefinition method) =>
            method.CustomAttributes.Any(attribute => remoteAttributes.Contains(attribute.AttributeType.FullName));

        /// <summary>Whether the body already begins with the call to Intercept (its first call).</summary>
        static bool IsWoven(MethodDefinition method)
        {
            Instruction call = method.Body.Instructions.FirstOrDefault(instruction => instruction.OpCode == OpCodes.Call);
            return call?.Operand is MethodReference callee && callee.Name == "Intercept" && callee.DeclaringType.FullName == "Mirror.RemoteCalls";
        }

        /// <summary>bool Mirror.RemoteCalls::Intercept(NetworkBehaviour, RuntimeMethodHandle, RuntimeTypeHandle, object[]).</summary>
        static MethodReference InterceptReference(ModuleDefinition module)
        {
            AssemblyNameReference stubs = module.AssemblyReferences.FirstOrDefault(reference => reference.Name == "Stubs")
                ?? throw new InvalidOperationException("the assembly does not reference Stubs");
            var remoteCalls = new TypeReference("Mirror", "RemoteCalls", module, stubs);
            var behaviour = new TypeReference("Mirror", "NetworkBehaviour", module, stubs);
            var methodHandle = new TypeReference("System", "RuntimeMethodHandle", module, module.TypeSystem.CoreLibrary, true);
            var typeHandle = new TypeReference("System", "RuntimeTypeHandle", module, module.TypeSystem.CoreLibrary, true);
            var intercept = new MethodReference("Intercept", module.TypeSystem.Boolean, remoteCalls);
            intercept.Parameters.Add(new ParameterDefinition(behaviour));
            intercept.Parameters.Add(new ParameterDefinition(methodHandle));
            intercept.Parameters.Add(new ParameterDefinition(typeHandle));
            intercept.Parameters.Add(new ParameterDefinition(new ArrayType(module.TypeSystem.Object)));
            return intercept;
        }

        /// <summary>Inserts at the top: if (Intercept(this, method, declaring type, new object[] { args... })) return;</summary>
        static void Weave(MethodDefinition method, MethodReference intercept)
        {
            MethodBody body = method.Body;
            body.SimplifyMacros();
            ILProcessor il = body.GetILProcessor();
            Instruction first = body.Instructions[0];
            void Emit(Instruction instruction) => il.InsertBefore(first, instruction);

            Emit(il.Create(OpCodes.Ldarg_0));
            Emit(il.Create(OpCodes.Ldtoken, method));
            Emit(il.Create(OpCodes.Ldtoken, method.DeclaringType));
            Emit(il.Create(OpCodes.Ldc_I4, method.Parameters.Count));
            Emit(il.Create(OpCodes.Newarr, method.Module.TypeSystem.Object));
            foreach (ParameterDefinition parameter in method.Parameters)
            {
                Emit(il.Create(OpCodes.Dup));
                Emit(il.Create(OpCodes.Ldc_I4, parameter.Index));
                Emit(il.Create(OpCodes.Ldarg, parameter));
                if (parameter.ParameterType.IsValueType || parameter.ParameterType.IsGenericParameter)
                    Emit(il.Create(OpCodes.Box, parameter.ParameterType));
                Emit(il.Create(OpCodes.Stelem_Ref));
            }
            Emit(il.Create(OpCodes.Call, intercept));
            Emit(il.Create(OpCodes.Brfalse, first));
            Emit(il.Create(OpCodes.Ret));
            body.OptimizeMacros();
        }
    }
}
