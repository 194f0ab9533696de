/*
 * Compiles C# source text in memory with Roslyn into a library, keeps the emitted bytes and the
 * emit result in fields, and later loads those bytes to reach a type and its methods. Calls go in
 * order: CompileSourcecode fills stream and result, EnumFailures reads the result, CreateType
 * loads the assembly, GetMethodInfo queries the loaded type.
 */
using System.Collections.Immutable;
using System.Reflection;
using System.Runtime.Loader;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;

namespace CaldeLor.Lib.Base;

/// <summary>
/// mögliche Exceptions:
/// ArgumentNullException
/// ArgumentException
/// InvalidOperationException
/// FileNotFoundException
/// FileLoadException
/// NotSupportedException
/// BadImageFormatException
/// </summary>
public class RoslynCompile
{
    private MemoryStream MemoryStream;
    private Type? Type;
    private EmitResult? Result;

    /// <summary>
    /// Sourcecode kompilieren
    /// </summary>
    public bool CompileSourcecode(string codeToCompile)
    {
        var syntaxTree = CSharpSyntaxTree.ParseText(codeToCompile);
        // A random name gives each compile its own assembly name.
        string assemblyName = Path.GetRandomFileName();
        // Only three references are given: the assembly of object, that of Console, and
        // System.Runtime.dll from the folder of the GCSettings assembly; code needing other
        // assemblies gets compile errors.
        var compilation = CSharpCompilation.Create(assemblyName,
                                         new[] { syntaxTree },
                                         references: new[] { typeof(object).GetTypeInfo().Assembly.Location,
                                                             typeof(Console).GetTypeInfo().Assembly.Location,
                                                             Path.Combine(Path.GetDirectoryName(typeof(System.Runtime.GCSettings).GetTypeInfo().Assembly.Location) ?? "",
                                                             "System.Runtime.dll")
                                                           }
                                                            .Select(r => MetadataReference.CreateFromFile(r))
                                                            .ToArray(),
                                         new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        MemoryStream = new MemoryStream();
        // Emit leaves the stream positioned at its end, which is why CreateType seeks back to 0
        // before loading.
        Result = compilation.Emit(MemoryStream);
        return Result.Success;
    }

    /// <summary>
    /// Enumeration der Compilierungfehler (wird vor ASsembler Create aufgerufen)
    /// </summary>
    public IEnumerable<string> EnumFailures()
    {
        if (Result != null)
        {
            // Plain warnings are skipped; only errors and warnings promoted to errors are kept.
            IEnumerable<Diagnostic> failures = Result.Diagnostics
                                                     .Where(diagnostic => diagnostic.IsWarningAsError || diagnostic.Severity == DiagnosticSeverity.Error);

            foreach (var f in failures)
            {
                // Diagnostics without a source tree yield no text.
                if (f?.Location?.SourceTree != null)
                {
                    FileLinePositionSpan pos = f.Location.GetLineSpan();
                    string[] lines = f.Location.SourceTree.ToString().Split(Environment.NewLine);
                    // The line index picks the whole source line, e.g. index 2 gives the third
                    // line; if splitting found fewer lines, the diagnostic's own span text is
                    // used.
                    string sourceLine = (pos.StartLinePosition.Line < lines.Length) ? lines[pos.StartLinePosition.Line] : f.Location.SourceTree.ToString().Substring(f.Location.SourceSpan.Start, f.Location.SourceSpan.Length);
                    yield return $"{f?.Id}: {f?.GetMessage(null)} '{sourceLine}'";
                }
            }
        }
    }

    /// <summary>
    /// Compilierungsergebnis als Typ verbindlichen nach MemoryStreamSeek(0) und .LoadFromStream
    /// </summary>
    /// <param name="namespaceClass">der Typ entsprechend als Namespace + Class</param>
    public void CreateType(string namespaceClass)
    {
        if (MemoryStream != null)
        {
            MemoryStream.Seek(0, SeekOrigin.Begin);
            // The default context cannot unload this assembly afterwards.
            Assembly? assembly = AssemblyLoadContext.Default.LoadFromStream(MemoryStream);
            // An unknown name leaves Type null, so GetMethodInfo then returns null.
            Type = assembly.GetType(namespaceClass);
        }
    }

    /// <summary>
    /// holt den Methodenbeschreibung
    /// </summary>
    public MethodInfo? GetMethodInfo(string methodName)
    {
        // First throws when no member has this name; a first match that is not a method gives
        // null.
        return Type?.GetMember(methodName).First() as MethodInfo;
    }
}
