/*
 * Builds a helper assembly from a text template the first time this class is used, then forwards
 * four parameterless calls to an object in that assembly through reflection. The static
 * constructor decides whether the DLL beside this assembly must be rebuilt, fills placeholders in
 * the template and compiles it with CompileCodes. It then hands the DLL path to InitializeMethods,
 * which stores the method handles and one shared instance in static fields. Draw and the other
 * public methods only invoke those stored handles.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.IO;
using System.CodeDom;

namespace Subassembly
{
    class RStO12_Tafel_2_Zeile_1_2_V2020
    {
        /// <summary>
        /// Shared by every instance of this class and set only by InitializeMethods; all four
        /// method fields follow the same rule.
        /// </summary>
        static object _subassemblyProxy = null;
        static MethodInfo _DrawMethod = null;
        static MethodInfo _GetLogicalNamesMethod = null;
        static MethodInfo _GetInputParametersMethod = null;
        static MethodInfo _GetOutputParametersMethod = null;
	
        static RStO12_Tafel_2_Zeile_1_2_V2020()
        {
            // The DLL is placed next to this assembly, while the template is looked up next to the
            // running executable, and these two directories can differ.
            string dllDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string outputDLLFilePath = Path.Combine(dllDirectory, "8b71dc322b5d452abe42f1bd7ae74d31_Proxy.dll");
            
            //Check the existence of proxy dll
            string currentDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            string templateFilePath = Path.Combine(currentDirectory, "ProxyDllTemplate.tpl");
            
            // A rebuild is needed when the DLL is missing, or when both files exist and the
            // template was written after the DLL, for example after the template was edited.
            bool needToGenerateProxyDll = false;
            if(!File.Exists(outputDLLFilePath))
                needToGenerateProxyDll = true;
            else
            {
                //The template exists and is newer, proxy dll needs to be regenerated
                if (File.Exists(templateFilePath))
                {
                    DateTime dllFileTime = File.GetLastWriteTime(outputDLLFilePath);
                    DateTime templateFileTime = File.GetLastWriteTime(templateFilePath);
                    if (dllFileTime < templateFileTime)
                        needToGenerateProxyDll = true;
                }
                else
                {
                    // When the DLL exists but the template does not, the constructor returns here
                    // before InitializeMethods runs, so the static fields keep their null values.
                    return;
                }
            }
            
            if(needToGenerateProxyDll)
            {
                //proxy template
                string classText = File.ReadAllText(templateFilePath);

                //replace contents
                string outputText = classText.Replace("%SubassemblyClassName_Proxy%", "RStO12_Tafel_2_Zeile_1_2_V2020");
                // Replace substitutes every occurrence of a placeholder, not just the first one.
                outputText = outputText.Replace("%XamlFileName_Proxy%", "8b71dc322b5d452abe42f1bd7ae74d31");
                outputText = outputText.Replace("%Version_Proxy%", "13.0.613.0");
                
                // These are the only references passed to the compiler, so the template code can
                // rely only on types from these assemblies.
                string[] assembliesReferenced = new[] { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };
                
                //Compile the codes
                if (File.Exists(outputDLLFilePath))
                    File.Delete(outputDLLFilePath);
                    
                // A compile error throws out of the static constructor, and the runtime reports
                // this as a TypeInitializationException when the class is first used.
                CompileCodes(outputText, assembliesReferenced, outputDLLFilePath);
            }

            //Initialize proxy instance and methods
            InitializeMethods(outputDLLFilePath);
        }
        
        static void InitializeMethods(string dllFile)
        {
            try
            {
                // Any failure in this block is caught and ignored, so fields not yet assigned stay
                // null; the true argument to GetType makes a missing type throw instead of
                // returning null.
                Assembly assembly = Assembly.LoadFrom(dllFile);
                Type type = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_2_Zeile_1_2_V2020", true);
                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(type);
            }
            catch (Exception)
            {
            }
        }
        
        static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks the compiler to include debug information, and the output is
            // written to outputDLLPath.
            CompilerParameters parameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            parameters.GenerateExecutable = false;
            
            //Compile proxy files
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults compile = provider.CompileAssemblyFromSource(parameters, sourceCodes);
                if (compile.Errors.HasErrors)
                {
                    throw new ApplicationException("Failed to compile assembly from source!" + compile.Errors.ToString());
                }
            }
        }
        
        /// <summary>
        /// Passes no arguments and discards any return value, so the target method must take no
        /// parameters or Invoke throws.
        /// </summary>
        public void Draw()
        {
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }
        
        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }
        
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        
        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
