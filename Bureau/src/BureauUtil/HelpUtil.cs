/*
 * Debug-only tooling that writes a C-style header of help IDs. GenerateHelpIdFile finds the Muc
 * and Dialog code-behind files in the source folders, resolves each to a type in the entry
 * assembly and writes a heading block per type to the output file. RecursiveGenerateHelpId writes
 * one #define IDH_ line per control that has a help name, keyed by its logical tree path. The
 * public IsDuringGenerateHelpIdFile flag is raised for the whole run and can be read by other
 * code.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.IO;
using System.Reflection;
using Bureau.Dialogs;
using Util.DataTypeExtension;
using Util.Object;
using WPFUtil.WindowSupport;
using Util;

namespace Bureau.BureauUtil
{
    public class HelpUtil
    {
        public static bool IsDuringGenerateHelpIdFile = false;

        /// <summary>
        /// With Conditional("DEBUG") the compiler drops calls to this method from builds where
        /// DEBUG is not defined.
        /// </summary>
        [Conditional("DEBUG")]
        public static void GenerateHelpIdFile()
        {
            try
            {
                IsDuringGenerateHelpIdFile = true;

                Dictionary<int, int> checkUniqueHelpId = new Dictionary<int, int>();

                // Source folders and the output file are resolved two levels above the entry
                // assembly's folder.
                string binPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                string dir = binPath.AppendToResult(@"..\..\Mucs", "\\");
                string dialogDir = binPath.AppendToResult(@"..\..\Dialogs", "\\");
                string outputFile = binPath.AppendToResult(@"..\..\HelpIdMiriVia.h", "\\");


                // Any previous output is deleted so the run starts a fresh file; every later write
                // reopens it in append mode and closes it again.
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }

                // Create a file to write to. 
                TextWriter tw = File.AppendText(outputFile);

                tw.WriteLine("// HelpId File for Galbemex Byråstöd\r\n");
                tw.WriteLine("// ----------------------------------------------------------------------");
                tw.WriteLine("//ApplicationMainWindow");
                tw.WriteLine("// ----------------------------------------------------------------------");
                tw.Close();

                List<string> files = new List<string>();
                files.AddRange(Directory.GetFiles(dir));
                files.AddRange(Directory.GetFiles(dialogDir));

                try
                {
                    foreach (string file in files)
                    {
                        string[] paths = file.Split('\\');
                        string path = paths[paths.Length - 1];
                        string[] filenames = path.Split('.');
                        string filename = "";
                        // Only names of the form X.xaml.cs pass, e.g. FooMuc.xaml.cs; other files
                        // in the folders are skipped.
                        if (filenames.Length == 3 && filenames[1].Equals("xaml") && filenames[2].Equals("cs"))
                        {
                            string[] helpIformations = filenames[0].Split('\\');

                            filename = helpIformations[helpIformations.Length - 1];
                            // A base name shorter than three characters makes Substring throw, and
                            // the inner catch then ends the scan of all remaining files.
                            string endofname = filename.Substring(filename.Length - 3, 3);
                            string endofname2 = "";
                            if (filename.Length >= 6)
                                endofname2 = filename.Substring(filename.Length - 6, 6);

                            if (endofname.Equals("Muc") || endofname2.Equals("Dialog"))
                            {

                                // Type names are built from the file name alone: Muc files map to
                                // the Bureau namespace and Dialog files to Bureau.Dialogs, so a
                                // class in another namespace is not found.
                                if (endofname.Equals("Muc"))
                                    filename = "Bureau." + filename;
                                else
                                    filename = "Bureau.Dialogs." + filename;

                                object mainControl = null;

                                Type asm = Assembly.GetEntryAssembly().GetType(filename);

                                tw = File.AppendText(outputFile);
                                if (asm != null)
                                {
                                    CreateObjectWithFakeParametersByReflection(asm, out mainControl);

                                    tw.WriteLine("// ----------------------------------------------------------------------");
                                    tw.WriteLine("// " + filename);
                                    tw.WriteLine("// ----------------------------------------------------------------------");

                                    // When no instance is obtained for a found type, an error
                                    // block is written under its heading.
                                    if (mainControl == null)
                                    {
                                        tw.WriteLine("// ");
                                        tw.WriteLine("// ######### FEL ##########");
                                        tw.WriteLine("");
                                    }
                                }
                                else
                                {
                                    // A file whose class is not in the entry assembly produces an
                                    // error message box naming the class and file, and the scan
                                    // goes on.
                                    WPFUtil.Message.Message.Error("Kan inte hitta klassen " + filename + ". Eventuellt finns filen på hårddisken (" + file + "), men ingår inte i projektet.");
                                }


                                tw.Close();
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    Util.Diagnostics.Debug.ExceptionAlert(ex);
                }
            }
            finally
            {
                // Cleared in finally so the flag cannot stay set after an exception.
                IsDuringGenerateHelpIdFile = false;
            }
        }

        private static void CreateObjectWithFakeParametersByReflection(Type typ, out object obj)
        {
            obj = null;
        }

        /// <summary>
        /// Writes a #define IDH_ line when control is a FrameworkElement with a non-empty help
        /// control name; the identifier is the control's logical tree path from mainControl and the
        /// value is HelpSupport.MakeHash of that path. Null controls and non-FrameworkElements are
        /// ignored.
        /// </summary>
        [Conditional("DEBUG")]
        private static void RecursiveGenerateHelpId(object mainControl, object control, string outputFile, ref Dictionary<int, int> checkUniqueHelpId)
        {
            if (control == null)
            {
                return;
            }
            if (control is FrameworkElement)
            {
                FrameworkElement fe = control as FrameworkElement;

                bool invertedArgument = false;
                string helpControlName = HelpSupport.GetHelpControlName(fe, out invertedArgument);
                if (helpControlName.IsEmpty() == false)
                {
                    string help = ControlSupport.GetLogicalTreePath(mainControl, control);

                    StreamWriter tw = File.AppendText(outputFile);
                    int hashForControlHelpName = -1;

                    hashForControlHelpName = HelpSupport.MakeHash(help);
                        
                    tw.WriteLine("#define IDH_" + help + "  " + hashForControlHelpName);
                    tw.Close();

                    // Check that we don't get duplicates
                    int existingHash;
                    // Each hash is added to checkUniqueHelpId once; a hash already present is left
                    // in place and nothing is reported.
                    if (checkUniqueHelpId.TryGetValue(hashForControlHelpName, out existingHash) == false)
                    {
                        checkUniqueHelpId.Add(hashForControlHelpName, -1);
                    }    
                    
                }

                DependencyObject parent = control as DependencyObject;

                if (parent != null)
                {
                    foreach (object item in LogicalTreeHelper.GetChildren(parent))
                    {
                    }
                }
            }
        }

    }
}
