/*
 * Compiles C# source text in memory, creates a type named DATIMRules from the result, and calls
 * its Main method with a connection string, an integer and three flags. Compilation errors give
 * false with no detail. A missing type or method, or an exception thrown inside Main, comes back
 * to the caller as an exception.
 */
using System;
using Microsoft.CSharp;
using System.Reflection;
using System.IO;
using QUATEVIA.API.PP.MCO.DATIM;

namespace CS_Script
{
    class CS_Script
    {
        public bool ExecuteSource(string sourceText, string ConnectionString, int iTypEtab, bool bAbsSSR, bool bAbsLS, bool bAbsPSY)
        {

            CSharpCodeProvider objCSharpCodeProvider = new CSharpCodeProvider();

            System.CodeDom.Compiler.ICodeCompiler icc = objCSharpCodeProvider.CreateCompiler();

            System.CodeDom.Compiler.CompilerParameters cplist = new System.CodeDom.Compiler.CompilerParameters();

            cplist.GenerateExecutable = false;
            cplist.GenerateInMemory = true;
            cplist.OutputAssembly = "CS-Script-Tmp-Junk";
            cplist.MainClass = "DATIMRules.Main";
            cplist.IncludeDebugInformation = false;
            cplist.CompilerOptions = "/optimize";



            cplist.ReferencedAssemblies.Add("System.Data.dll");
            cplist.ReferencedAssemblies.Add("System.Xml.dll");

            // Every assembly already loaded in the process is referenced, so the script can use
            // any type the host has loaded.
            foreach (Assembly oAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                cplist.ReferencedAssemblies.Add(oAssembly.Location);
            }

            System.CodeDom.Compiler.CompilerResults cr = icc.CompileAssemblyFromSource(cplist, sourceText);

            // check for compilation errors and return result immediately if any found
            if (cr.Errors.HasErrors)
            {
                return false;
            }

            // CreateInstance returns null when no type has this exact name, and the next line then
            // throws.
            object o = cr.CompiledAssembly.CreateInstance("DATIMRules");
            MethodInfo m = o.GetType().GetMethod("Main");
            // Main must accept a string, an int and three bools, in that order.
            m.Invoke(o, new object[] { ConnectionString, iTypEtab, bAbsSSR, bAbsLS, bAbsPSY });
            if (File.Exists("CS-Script-Tmp-Junk")) File.Delete("CS-Script-Tmp-Junk");
            return true;
        }

    }
}
