/*
 * Builds the list of public instance field names and types for a HIVE defaults class picked by two
 * strings, and hands back a new instance of that class alongside it. GetProperties chooses the
 * class from an output name and a component name, constructs it (passing units to the constructors
 * that take them) and reflects its fields through GetFields. DeepCopy copies such a field list
 * into a new list, and TryCastObject turns Grasshopper number, integer and interval values into
 * plain values, logging and returning null for anything else. The static methods share no state,
 * so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Eto.Forms;

using Grasshopper.Kernel.Types;
using Grasshopper;

using Rhino;
using Rhino.Geometry;

using HIVE.Utilities;
using HIVE.DefaultParameters;

namespace HIVE.CustomObjectClasses
{
    public class ConstructorClass
    {
        /// <summary>
        /// Reflects over the passed Type and returns one (name, field type) pair per public
        /// instance field. Properties and static fields are left out, and the .NET GetFields call
        /// does not promise any particular order.
        /// </summary>
        public static List<Tuple<string, Type>> GetFields<T>(Type type)
        {
            List<Tuple<string, Type>> FieldNames = new List<Tuple<string, Type>>();

            // Public has to be combined with Instance or Static, or reflection returns no fields
            // at all.
            FieldInfo[] FIs = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            foreach (FieldInfo FI in FIs)
            {
                Tuple<string, Type> currentTuple = new Tuple<string, Type>(FI.Name, FI.FieldType);
                FieldNames.Add(currentTuple);
            }
            return FieldNames;
        }
        /// <summary>
        /// The outputName must exactly match one of five category strings, case included. The
        /// componentName is then matched by substring, testing "Physic", then "CA", then "Network",
        /// and the first hit wins. On success errorMessage is empty and both out values hold the
        /// new object and its type. On any mismatch the method returns null, not an empty list,
        /// with errorMessage set and both out values still null.
        /// </summary>
        public static List<Tuple<string, Type>> GetProperties(string outputName, string componentName, string units, out Type classType, out object classInstance, out string errorMessage)
        {
            List<Tuple<string, Type>> toReturn = new List<Tuple<string, Type>>();

            // Out parameters must be assigned before any return, so setting them first lets every
            // early "return null" branch compile and leaves them null on failure.
            errorMessage = "";
            classType = null;
            classInstance = null;

            switch (outputName)
            {
                case "Attributes Defaults":
                    switch (componentName)
                    {
                        // Guards are tried top-down, so a name like "Physics CA" takes this branch
                        // and is never tested for "CA". A null componentName matches no "case
                        // string s" pattern and falls to default. "Physics" contains "Physic", so
                        // both spellings match.
                        case string s when s.Contains("Physic"):
                            // The attributes defaults classes are built without the units
                            // argument, unlike the other categories.
                            var phyAtt = new HIVE_Physics_AttributesDefaults();
                            toReturn = GetFields<HIVE_Physics_AttributesDefaults>(phyAtt.GetType());
                            // classType comes from the instance itself, so it always names the
                            // same class whose fields were just listed in toReturn.
                            classType = phyAtt.GetType(); classInstance = phyAtt;
                            break;
                        case string s when s.Contains("CA"):
                            var caAtt = new HIVE_CA_AttributesDefaults();
                            toReturn = GetFields<HIVE_CA_AttributesDefaults>(caAtt.GetType());
                            classType = caAtt.GetType(); classInstance = caAtt;
                            break;
                        case string s when s.Contains("Network"):
                            var netAtt = new HIVE_Network_AttributesDefaults();
                            toReturn = GetFields<HIVE_Network_AttributesDefaults>(netAtt.GetType());
                            classType = netAtt.GetType(); classInstance = netAtt;
                            break;
                        default:
                            // Returning here skips the final "return toReturn", so the caller gets
                            // null and must read errorMessage.
                            errorMessage = "Could not identify a valid HIVE attributes defaults element. Please connect the output of this component to the input of a component's defaults to override them"; return null;
                    }
                    break;
                case "Behavior Defaults":
                    switch (componentName)
                    {
                        case string s when s.Contains("Physic"):
                            // From this category on, units is passed to the constructor, so the
                            // defaults it fills in can depend on that string.
                            var phyBeh = new HIVE_Physics_BehaviorDefaults(units);
                            toReturn = GetFields<HIVE_Physics_BehaviorDefaults>(phyBeh.GetType());
                            classType = phyBeh.GetType(); classInstance = phyBeh;
                            break;
                        case string s when s.Contains("CA"):
                            var caBeh = new HIVE_CA_BehaviorDefaults(units);
                            toReturn = GetFields<HIVE_CA_BehaviorDefaults>(caBeh.GetType());
                            classType = caBeh.GetType(); classInstance = caBeh;
                            break;
                        case string s when s.Contains("Network"):
                            var netBeh = new HIVE_Network_BehaviorDefaults(units);
                            toReturn = GetFields<HIVE_Network_BehaviorDefaults>(netBeh.GetType());
                            classType = netBeh.GetType(); classInstance = netBeh;
                            break;
                        default:
                            errorMessage = "Could not identify a valid HIVE behavior defaults element. Please connect the output of this component to the input of a component's defaults to override them"; return null;
                    }
                    break;
                case "Milieu Defaults":
                    switch (componentName)
                    {
                        case string s when s.Contains("Physic"):
                            var phyMil = new HIVE_Physics_MilieuDefaults(units);
                            toReturn = GetFields<HIVE_Physics_MilieuDefaults>(phyMil.GetType());
                            classType = phyMil.GetType(); classInstance = phyMil;
                            break;
                        case string s when s.Contains("CA"):
                            var caMil = new HIVE_CA_MilieuDefaults(units);
                            toReturn = GetFields<HIVE_CA_MilieuDefaults>(caMil.GetType());
                            classType = caMil.GetType(); classInstance = caMil;
                            break;
                        case string s when s.Contains("Network"):
                            // Network milieu defaults take no units argument, unlike the Physics
                            // and CA milieu classes above.
                            var netMil = new HIVE_Network_MilieuDefaults();
                            toReturn = GetFields<HIVE_Network_MilieuDefaults>(netMil.GetType());
                            classType = netMil.GetType(); classInstance = netMil;
                            break;
                        default:
                            errorMessage = "Could not identify a valid HIVE milieu defaults element. Please connect the output of this component to the input of a component's defaults to override them"; return null;
                    }
                    break;
                case "Simulation Defaults":
                    switch (componentName)
                    {
                        case string s when s.Contains("Physic"):
                            var phySim = new HIVE_Physics_SimulationDefaults(units);
                            toReturn = GetFields<HIVE_Physics_SimulationDefaults>(phySim.GetType());
                            classType = phySim.GetType(); classInstance = phySim;
                            break;
                        case string s when s.Contains("CA"):
                            var caSim = new HIVE_CA_SimulationDefaults(units);
                            toReturn = GetFields<HIVE_CA_SimulationDefaults>(caSim.GetType());
                            classType = caSim.GetType(); classInstance = caSim;
                            break;
                        case string s when s.Contains("Network"):
                            var netSim = new HIVE_Network_SimulationDefaults(units);
                            toReturn = GetFields<HIVE_Network_SimulationDefaults>(netSim.GetType());
                            classType = netSim.GetType(); classInstance = netSim;
                            break;
                        default:
                            errorMessage = "Could not identify a valid HIVE simulation defaults element. Please connect the output of this component to the input of a component's defaults to override them"; return null;
                    }
                    break;
                case "Sociability Defaults":
                    switch (componentName)
                    {
                        case string s when s.Contains("Physic"):
                            var phySoc = new HIVE_Physics_SociabilityDefaults(units);
                            toReturn = GetFields<HIVE_Physics_SociabilityDefaults>(phySoc.GetType());
                            classType = phySoc.GetType(); classInstance = phySoc;
                            break;
                        case string s when s.Contains("CA"):
                            var caSoc = new HIVE_CA_SociabilityDefaults(units);
                            toReturn = GetFields<HIVE_CA_SociabilityDefaults>(caSoc.GetType());
                            classType = caSoc.GetType(); classInstance = caSoc;
                            break;
                        case string s when s.Contains("Network"):
                            var netSoc = new HIVE_Network_SociabilityDefaults(units);
                            toReturn = GetFields<HIVE_Network_SociabilityDefaults>(netSoc.GetType());
                            classType = netSoc.GetType(); classInstance = netSoc;
                            break;
                        default:
                            errorMessage = "Could not identify a valid HIVE sociability defaults element. Please connect the output of this component to the input of a component's defaults to override them"; return null;
                    }
                    break;
                // Reached for any outputName outside the five exact strings, e.g. "Attribute
                // Defaults" without the "s", or a different letter case.
                default: 
                    errorMessage = "Could not identify a valid HIVE defualts element. Please connect the output of this component to the input of a component's defaults to override them"; return null;
            }
            return toReturn;
        }
        /// <summary>
        /// Builds a new list of new tuples holding the same name and Type references. Adding,
        /// removing or replacing entries in the result leaves initList unchanged. A null initList
        /// throws when the foreach starts.
        /// </summary>
        public static List<Tuple<string, Type>> DeepCopy(List<Tuple<string, Type>> initList)
        {
            List<Tuple<string, Type>> toReturn = new List<Tuple<string, Type>>();
            foreach (Tuple<string, Type> tup in initList)
            {
                string name = tup.Item1;
                Type type = tup.Item2;

                toReturn.Add(new Tuple<string, Type>(name, type));
            }
            return toReturn;
        }
        /// <summary>
        /// The checks run in order. A GH_Number becomes a double only when targetType is double,
        /// and an int only when it is int. With any other targetType it matches none of the later
        /// checks, since it is neither GH_Integer nor GH_Interval, and ends in the logging branch.
        /// GH_Integer and GH_Interval are converted whatever targetType says. The result comes back
        /// as object, so value results are boxed and the caller must cast it and check for null.
        /// </summary>
        public static object TryCastObject(object inputData, Type targetType, Logger _Logger)
        {
            //Casts
            if (inputData is GH_Number number && targetType == typeof(double))
            {
                return ConversionsClass.ConvertGHNumbertoDouble(number);
            }
            else if (inputData is GH_Number number1 && targetType == typeof(int))
            {
                return ConversionsClass.ConvertGHNumbertoInt(number1);
            }
            else if (inputData is GH_Integer integer)
            {
                // This branch ignores targetType, so a GH_Integer requested as double still comes
                // back as whatever ConvertGHInttoInt returns.
                return ConversionsClass.ConvertGHInttoInt(integer);
            }
            else if (inputData is GH_Interval ghInterval)
            {
                return ConversionsClass.ConvertGHIntervaltoInterval(ghInterval);
            }
            else
            {
                // A null inputData fails every "is" test and lands here; interpolating null writes
                // nothing in its place, so the message ends after "cast ".
                _Logger.Log($"[TryCastObject] Could not cast {inputData}", "DEBUG");
                return null;
            }
        }

        /// <summary>
        /// Returns a fixed label no matter what the instance holds.
        /// </summary>
        public override string ToString()
        {
            return "H.I.V.E. Constructor";
        }
    }
}
