/*
 * Copies chosen settings from an application's ".exe.config.old" file back into its current
 * ".exe.config" when they differ. Main takes the application name from the first argument and uses
 * it both to pick the list of paths and names to check and to find the two files beside this
 * executable. For each entry, GetElement finds the element in both documents and XMLCompare checks
 * them. On a mismatch the current element is replaced by the old one. The current file is written
 * only if something was replaced, and any exception is printed and ends the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace UpdateConfigFile
{
    internal class Program
    {
        /// <summary>
        /// Keyed by the application name. Each tuple holds a path relative to the root and the
        /// value that element's "name" attribute must have.
        /// </summary>
        private static readonly Dictionary<string, Tuple<string, string>[]> _ComparedParameters =
            new Dictionary<string, Tuple<string, string>[]>
            {
                {
                    "HandPunchServiceManager",
                    new []
                    {
                        Tuple.Create ("./applicationSettings/HandPunchServiceManager.Properties.Settings/setting", "PathErrorLog"),
                        Tuple.Create("./applicationSettings/HandPunchServiceManager.Properties.Settings/setting", "StartStopTimeout"),
                        Tuple.Create("./nlog/variable", "logDir"),
                        Tuple.Create("./nlog/targets/target", "LogFileClient"),
                        Tuple.Create("./nlog/rules/logger", "*"),
                    }
                },
                {
                    "HandPunchService",
                    new[]
                    {
                        Tuple.Create("./nlog/variable", "logDir"),
                        Tuple.Create("./nlog/variable", "backupDir"),
                        Tuple.Create("./nlog/targets/target", "AttendaceLogBackup"),
                        Tuple.Create("./nlog/targets/target", "ServiceLog"),
                        Tuple.Create("./nlog/rules/logger", "AttendaceLogBackup"),
                        Tuple.Create("./nlog/rules/logger", "ServiceLog"),
                    }
                }
            };

        static void Main(string[] args)
        {
            try
            {
                if (args.Length == 0) return;

                // Null when either file is absent, in which case nothing is touched.
                var configFiles = GetConfigFiles(args[0]);
                if (configFiles == null) return;
                
                var doc = XDocument.Load(configFiles.Item1);
                var docOld = XDocument.Load(configFiles.Item2);

                var save = false;
                // A name with no entry here throws, and the catch below prints the message.
                foreach (var parameter in _ComparedParameters[args[0]])
                {
                    var primaryParameter = GetElement(doc, parameter.Item1, parameter.Item2);
                    var secondaryParameter = GetElement(docOld, parameter.Item1, parameter.Item2);

                    // A setting missing from either file is left as it is.
                    if (primaryParameter == null || secondaryParameter == null) continue;
                    
                    if (XMLCompare(primaryParameter, secondaryParameter)) continue;

                    // The old element takes the current one's place in doc. docOld itself is never
                    // saved.
                    primaryParameter.ReplaceWith(secondaryParameter);
                    save = true;
                }

                if (save)
                {
                    doc.Save(configFiles.Item1);
                }


                // Deletion follows the save and happens whether or not anything changed.
                if (args.Length > 1 && args[1] == "/d")
                {
                    File.Delete(configFiles.Item2);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private static Tuple<string, string> GetConfigFiles(string appName)
        {
            // For example, "HandPunchService" gives HandPunchService.exe.config and
            // HandPunchService.exe.config.old in the base directory.
            var location = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, appName + ".exe.config");
            var locationOld = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, appName + ".exe.config.old");

            if (!File.Exists(location) || !File.Exists(locationOld)) return null;

            return Tuple.Create(location, locationOld);
        }

        private static XElement GetElement(XDocument doc, string element, string attribute)
        {
            // First try: the first element the XPath selects whose name attribute equals the
            // wanted value.
            var targetElement = doc.Root.XPathSelectElements(element)
                                   .FirstOrDefault(e => e.Attribute("name").Value == attribute);

            if (targetElement == null)
            {
                // Fallback walk matching by local name, which ignores namespaces. Splitting
                // "./nlog/variable" gives ".", "nlog" and "variable". The loop skips "." and steps
                // down to the first child with each name, checking the name attribute only at the
                // last level. It yields null if a level is missing.
                var struc = element.Split('/');

                targetElement = doc.Root;
                for (int i = 1; i < struc.Length; i++)
                {
                    if (targetElement == null) break;
                    targetElement = targetElement.Elements()
                                                 .FirstOrDefault(e => e.Name.LocalName == struc[i]
                                                                      && (i < struc.Length - 1 ||
                                                                          e.Attribute("name").Value == attribute)
                                                         );
                }
            }

            return targetElement;
        }

        /// <summary>
        /// Returns true only if attributes, child elements and text all match recursively.
        /// </summary>
        private static bool XMLCompare(XElement primary, XElement secondary)
        {
            // Compare Attributes
            if (primary.HasAttributes)
            {
                if (primary.Attributes().Count() != secondary.Attributes().Count()) return false;

                foreach (var attribute in primary.Attributes())
                {
                    if (secondary.Attribute(attribute.Name.LocalName) == null) return false;
                    // Attributes are paired by local name, and their values are compared ignoring
                    // case.
                    if (attribute.Value.ToLower() != secondary.Attribute(attribute.Name.LocalName).Value.ToLower())
                        return false;
                }
            }
            
            if (primary.HasElements)
            {
                if (primary.Elements().Count() != secondary.Elements().Count()) return false;
                // Children are paired by position, so the same children in another order count as
                // different.
                for (int i = 0; i < primary.Elements().Count(); i++)
                {
                    if (!XMLCompare(primary.Elements().Skip(i).Take(1).Single(),
                        secondary.Elements().Skip(i).Take(1).Single())) return false;
                }
            }

            // Value joins all descendant text, and unlike attribute values it is compared
            // case-sensitively.
            return primary.Value == secondary.Value;
        }
    }
}
