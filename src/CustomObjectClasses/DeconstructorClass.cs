/*
 * Converts H.I.V.E. objects and script outputs to and from Grasshopper data. GetProperties reads
 * the public instance fields of each recognized input into one branch of name/value tuples per
 * input, and refuses mixed types. Its input can be the non-null list that StructureToList flattens
 * from a goo tree. DeepCopy and CheckForUpdates work on the same name/value tuple list shape, so a
 * caller can keep a copy and tell whether the field names changed between runs. ConvertOutput and
 * ProcessDataTree go the other way: they turn a value, list, GH_Structure or typed DataTree into a
 * DataTree<object>, and report unsupported tree types through the logger and an error string. No
 * state is shared, and every method except ToString is static.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using HIVE.DefaultParameters;
using HIVE.Utilities;

namespace HIVE.CustomObjectClasses
{
    public class DeconstructorClass
    {
        /// <summary>
        /// Builds a new list with the same length and order, keeping each name and passing each
        /// value through CloneObject, so how deep a value is copied depends on its type there. An
        /// empty initList gives an empty list, and a null one throws at the foreach.
        /// </summary>
        public static List<Tuple<string, object>> DeepCopy(List<Tuple<string, object>> initList)
        {
            List<Tuple<string, object>> copiedList = new List<Tuple<string, object>>();

            foreach (var item in initList)
            {
                // Deep copy the name (strings are immutable but ensure explicit copy)
                string name = item.Item1;

                // Deep copy the value (if it's a reference type, clone it; otherwise, keep as is)
                object value = CloneObject(item.Item2);

                // Add the new copied tuple to the list
                copiedList.Add(new Tuple<string, object>(name, value));
            }

            return copiedList;
        }


        /// <summary>
        /// Copies one value by testing its type in order. Null stays null. Anything ICloneable uses
        /// its own Clone, which for arrays is the framework's shallow copy and for strings is the
        /// same instance. Any object that matches none of the tests, boxed numbers included, comes
        /// back as the same instance, so a mutable object of such a type stays shared with the
        /// source list.
        /// </summary>
        private static object CloneObject(object? obj)
        {
            if (obj == null) return null;

            // If object implements ICloneable, clone it
            if (obj is ICloneable cloneableObj)
            {
                return cloneableObj.Clone();
            }
            // Handle specific types that do not implement ICloneable (e.g., List<object>, Dictionary<string, object>)
            else if (obj is List<object> listObject)
            {
                // Only the list itself is new: its elements are the same object references, so
                // changing an element object shows in both lists.
                return new List<object>(listObject);
            }
            else if (obj is Dictionary<string, object> dictObject)
            {
                var newDict = new Dictionary<string, object>();
                foreach (var pair in dictObject)
                {
                    // Recursing means a dictionary nested as a value is rebuilt level by level
                    // rather than shared.
                    newDict[pair.Key] = CloneObject(pair.Value);
                }
                return newDict;
            }

            // Handle value types (e.g., int, double) and return them as they are
            return obj;

            
        }

        /// <summary>
        /// Reports whether the field layout changed, not the values. It returns true when there is
        /// no previous list, when the counts differ, or when any name differs at the same index.
        /// Example: old [(a,1),(b,2)] against new [(a,5),(b,9)] gives false, while against
        /// [(a,1),(c,2)] it gives true at index 1. newList must be non-null whenever oldList has
        /// items, since its Count is read.
        /// </summary>
        public static bool CheckForUpdates(List<Tuple<string, object>> oldList, List<Tuple<string, object>> newList)
        {
            Boolean update = false; //so it doesn't always update, and it has a default value

            // Check if the old list is null or empty, or the counts differ
            if (oldList == null || oldList.Count == 0)
            {
                // A missing or empty previous list always counts as an update, even when newList
                // is empty too.
                update = true;
                return update;
            }
            else if (oldList.Count != newList.Count)
            {
                // Returning here on differing counts also keeps oldList[i] in range inside the
                // loop, since both lists then have the same length.
                update = true;
                return update;
            }

            // Loop through new inputs
            for (int i = 0; i < newList.Count; i++)
            {
                // Access the name from our tuple
                string oldItemName = oldList[i].Item1;

                string newItemName = newList[i].Item1;

                // Update when the names differ
                if (oldItemName != newItemName)
                {
                    update = true;
                    return update;
                }
            }
            // Reached only when every name matches in the same order, so update is still false.
            return update;
           
        }

 

        /// <summary>
        /// Flattens every branch into one list in branch order and drops null items. The paths are
        /// lost, so a tree {0}:[a, null], {1}:[b] becomes [a, b].
        /// </summary>
        public static List<IGH_Goo> StructureToList(GH_Structure<IGH_Goo> inputStructure)
        {
            var flattenedList = new List<IGH_Goo>();

            foreach (var branch in inputStructure.Branches)
            {
                foreach (var item in branch)
                {
                    if (item != null)
                    {
                        flattenedList.Add(item);
                    }
                }
            }

            return flattenedList;
        }

        /// <summary>
        /// Goo wrappers are replaced by the plain value ScriptVariable returns, and anything else,
        /// null included, passes through unchanged.
        /// </summary>
        private static object UnwrapGoo(object obj)
        {
            // Unwrap Goo types to their script value
            if (obj is IGH_Goo gooObj)
            {
                return gooObj.ScriptVariable();
            }

            // If not a Goo type (already unwrapped or a raw type)
            return obj;
        }

        /// <summary>
        /// Builds a DataTree&lt;object&gt; from any output. The type tests run in order, so any
        /// enumerable other than a string takes the first branch and is flattened onto path {0}.
        /// Only non-enumerable objects reach the GH_Structure and DataTree tests. A null obj falls
        /// through to the last branch and yields one null item on {0}. errorState stays null unless
        /// ProcessDataTree sets it.
        /// </summary>
        public static DataTree<object> ConvertOutput(object obj, Utilities.Logger logger, out string errorState)
        {
            var convertedStructure = new DataTree<object>();
            errorState = null;

            // Check if the object is an enumerable like a List or array
            if (obj is System.Collections.IEnumerable enumerable && !(obj is string)) // string is also an enumerable so we have to exclude it
            {

                // Example: a List<int> {4, 7} becomes {0}:[4, 7], and any element that is goo is
                // unwrapped first.
                foreach (var item in enumerable)
                {
                    // Process each item in the list
                    var unwrappedItem = UnwrapGoo(item);
                    convertedStructure.Add(unwrappedItem, new GH_Path(0)); // Add each output to the structure
                }
            }
            // Check if it's a Grasshopper-specific tree type (GH_Structure<IGH_Goo>)
            else if (obj is GH_Structure<IGH_Goo> ghStructure)
            {
                foreach (var path in ghStructure.Paths)
                {
                    // The copied path keeps each item on the same path it had in the source
                    // structure.
                    var ghPath = new GH_Path(path); // Align path with original structure
                    foreach (var item in ghStructure.get_Branch(path))
                    {
                        var unwrappedItem = UnwrapGoo(item);
                        convertedStructure.Add(unwrappedItem, ghPath); // Add items to corresponding paths
                    }
                }
            }
            else if (obj != null && obj.GetType().IsGenericType && obj.GetType().GetGenericTypeDefinition() == typeof(DataTree<>))
            {
                // errorState comes out of ProcessDataTree here, and this is the only way
                // ConvertOutput reports a failure.
                convertedStructure = ProcessDataTree(obj, logger, out errorState);
            }
            else
            {
                // Fallback for single objects, with unwrapping
                var unwrappedObj = UnwrapGoo(obj);
                // A single value, such as one goo, a string or null, becomes one item on {0}.
                convertedStructure.Add(unwrappedObj, new GH_Path(0)); // Add output to the structure
            }

            return convertedStructure;
        }
        
        /// <summary>
        /// Copies a typed DataTree into a DataTree&lt;object&gt;, choosing a helper by the tree's
        /// item type through reflection. The match is exact equality, so a
        /// DataTree&lt;NurbsCurve&gt;, for example, is not handled as a Curve tree. An unsupported
        /// item type or a null obj logs a DEBUG message, sets errorState and returns an empty tree.
        /// A non-DataTree object returns an empty tree with errorState still null.
        /// </summary>
        public static DataTree<object> ProcessDataTree(object obj, Utilities.Logger logger, out string errorState)
        {
            var convertedGHStructure = new DataTree<object>();
            errorState = null;
            
            if (obj != null)
            {
                var type = obj.GetType();
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(DataTree<>))
                {
                    // The one generic argument of DataTree<T> is T, the item type that picks the
                    // helper below.
                    Type innerType = type.GetGenericArguments()[0];
                    if (innerType == typeof(Point3d))
                    {
                        // Each cast in this chain holds because the item type was just matched
                        // exactly.
                        ProcessPointTree((DataTree<Point3d>)obj, ref convertedGHStructure);
                    }
                    else if (innerType == typeof(Curve))
                    {
                        ProcessCurveTree((DataTree<Curve>)obj, ref convertedGHStructure);
                    }
                    else if (innerType == typeof(string))
                    {
                        ProcessStringTree((DataTree<string>)obj, ref convertedGHStructure);
                    }
                    else if (innerType == typeof(int))
                    {
                        ProcessIntegerTree((DataTree<int>)obj, ref convertedGHStructure);
                    }
                    else if (innerType == typeof(double))
                    {
                        ProcessDoubleTree((DataTree<double>)obj, ref convertedGHStructure);
                    }
                    else if (innerType == typeof(Interval))
                    {
                        ProcessIntervalTree((DataTree<Interval>)obj, ref convertedGHStructure);
                    }
                    else
                    {
                        // Item types with no helper, such as bool or Vector3d, end up here.
                        logger.Log("Unhandled DataTree type: " + innerType.Name, "DEBUG");
                        errorState = "Unhandled DataTree type: " + innerType.Name;
                    }
                }
            }
            else
            {
                logger.Log("Object is null.", "DEBUG");
                errorState = "Object is null.";
            }

            return convertedGHStructure;
        }

        // Helper methods to process each DataTree type
        private static void ProcessCurveTree(DataTree<Curve> curveTree, ref DataTree<object> convertedTree)
        {
            foreach (var path in curveTree.Paths)
            {
                var branch = curveTree.Branch(path);
                foreach (Curve curve in branch)
                {
                    if (curve != null)
                    {
                        convertedTree.Add(curve, path);
                    }
                }
            }
        }

        /// <summary>
        /// Every point except Point3d.Unset is copied to its original path; Point3d is a struct, so
        /// Unset is the only item this helper can skip.
        /// </summary>
        private static void ProcessPointTree(DataTree<Point3d> pointTree, ref DataTree<object> convertedTree)
        {
            foreach (var path in pointTree.Paths)
            {
                var branch = pointTree.Branch(path);
                foreach (Point3d point in branch)
                {
                    if (point != Point3d.Unset)
                    {
                        convertedTree.Add(point, path);
                    }
                }
            }
        }

        /// <summary>
        /// Null strings are skipped, while empty strings are kept on their path.
        /// </summary>
        private static void ProcessStringTree(DataTree<string> stringTree, ref DataTree<object> convertedTree)
        {
            foreach (var path in stringTree.Paths)
            {
                var branch = stringTree.Branch(path);
                foreach (string strItem in branch)
                {
                    if (strItem != null)
                    {
                        convertedTree.Add(strItem, path);
                    }
                }
            }
        }

        /// <summary>
        /// Integers cannot be null, so every item is boxed and copied to its path without
        /// filtering; empty branches still leave no path.
        /// </summary>
        private static void ProcessIntegerTree(DataTree<int> intTree, ref DataTree<object> convertedTree)
        {
            foreach (var path in intTree.Paths)
            {
                var branch = intTree.Branch(path);
                foreach (var item in branch)
                {
                    convertedTree.Add(item, path);
                }
            }
        }

        /// <summary>
        /// Every double, NaN included, is copied to its path without filtering.
        /// </summary>
        private static void ProcessDoubleTree(DataTree<double> doubleTree, ref DataTree<object> convertedTree)
        {
            foreach (var path in doubleTree.Paths)
            {
                var branch = doubleTree.Branch(path);
                foreach (var item in branch)
                {
                    convertedTree.Add(item, path);
                }
            }
        }

        /// <summary>
        /// Every interval is copied to its path, and no item is skipped.
        /// </summary>
        private static void ProcessIntervalTree(DataTree<Interval> intervalTree, ref DataTree<object> convertedTree)
        {
            foreach (var path in intervalTree.Paths)
            {
                var branch = intervalTree.Branch(path);
                foreach (var item in branch)
                {
                    convertedTree.Add(item, path);
                }
            }
        }

        /// <summary>
        /// Puts the public instance fields of each input into branch {i} as (field name, value)
        /// tuples, where i is the input's position. The first recognized type is kept in firstType,
        /// and a later input of another type returns null. Example: inputs [A, A, B] fill {0} and
        /// {1}, then B returns null. error is never cleared, so a tree can come back with a
        /// non-empty error. Items must be non-null, since ScriptVariable is called on each.
        /// </summary>
        public static DataTree<Tuple<string, object>> GetProperties(List<IGH_Goo> classInputList, out System.Type? firstType, out string error)
        {
            var allProperties = new DataTree<Tuple<string, object>>();
            int index = 0;
            firstType = null; // Track the type of the first object
            error = "";


            // Iterate over each IGH_Goo in the list
            foreach (var classInput in classInputList)
            {
                Boolean consistentTypeFlag = true; // Flag to track if all types are consistent
                
                // ScriptVariable gives the value the goo wraps, and the switch below tests it by
                // runtime type.
                var unwrappedObj = classInput.ScriptVariable();

                var fields = new List<Tuple<string, object>>();
                System.Type? currentType = null;

                // Switch case based on object type
                switch (unwrappedObj)
                {
                    case HIVE_Physics_AttributesDefaults physicsAttributesInstance:
                        currentType = physicsAttributesInstance.GetType();
                        fields = GetFields<HIVE_Physics_AttributesDefaults>(currentType, physicsAttributesInstance);
                        break;

                    case HIVE_CA_AttributesDefaults cAAttributesInstance:
                        currentType = cAAttributesInstance.GetType();
                        fields = GetFields<HIVE_CA_AttributesDefaults>(currentType, cAAttributesInstance);
                        break;

                    case HIVE_Network_AttributesDefaults networkAttributesInstance:
                        currentType = networkAttributesInstance.GetType();
                        fields = GetFields<HIVE_Network_AttributesDefaults>(currentType, networkAttributesInstance);
                        break;


                    case HIVE_Physics_BehaviorDefaults physicsBehaviorInstance:
                        currentType = physicsBehaviorInstance.GetType();
                        fields = GetFields<HIVE_Physics_BehaviorDefaults>(currentType, physicsBehaviorInstance);
                        break;

                    case HIVE_CA_BehaviorDefaults cABehaviorInstance:
                        currentType = cABehaviorInstance.GetType();
                        fields = GetFields<HIVE_CA_BehaviorDefaults>(currentType, cABehaviorInstance);
                        break;

                    case HIVE_Network_BehaviorDefaults networkBehaviorInstance:
                        currentType = networkBehaviorInstance.GetType();
                        fields = GetFields<HIVE_Network_BehaviorDefaults>(currentType, networkBehaviorInstance);
                        break;


                    case HIVE_Physics_MilieuDefaults physicsMilieuInstance:
                        currentType = physicsMilieuInstance.GetType();
                        fields = GetFields<HIVE_Physics_MilieuDefaults>(currentType, physicsMilieuInstance);
                        break;

                    case HIVE_CA_MilieuDefaults cAMilieuInstance:
                        currentType = cAMilieuInstance.GetType();
                        fields = GetFields<HIVE_CA_MilieuDefaults>(currentType, cAMilieuInstance);
                        break;

                    case HIVE_Network_MilieuDefaults networkMilieuInstance:
                        currentType = networkMilieuInstance.GetType();
                        fields = GetFields<HIVE_Network_MilieuDefaults>(currentType, networkMilieuInstance);
                        break;


                    case HIVE_Physics_SimulationDefaults physicsSimulationDefaultsInstance:
                        currentType = physicsSimulationDefaultsInstance.GetType();
                        fields = GetFields<HIVE_Physics_SimulationDefaults>(currentType, physicsSimulationDefaultsInstance);
                        break;

                    case HIVE_CA_SimulationDefaults cASimulationDefaultsInstance:
                        currentType = cASimulationDefaultsInstance.GetType();
                        fields = GetFields<HIVE_CA_SimulationDefaults>(currentType, cASimulationDefaultsInstance);
                        break;

                    case HIVE_Network_SimulationDefaults networkSimulationDefaultsInstance:
                        currentType = networkSimulationDefaultsInstance.GetType();
                        fields = GetFields<HIVE_Network_SimulationDefaults>(currentType, networkSimulationDefaultsInstance);
                        break;


                    case HIVE_Physics_SociabilityDefaults physicsSociabilityInstance:
                        currentType = physicsSociabilityInstance.GetType();
                        fields = GetFields<HIVE_Physics_SociabilityDefaults>(currentType, physicsSociabilityInstance);
                        break;

                    case HIVE_CA_SociabilityDefaults cASociabilityInstance:
                        currentType = cASociabilityInstance.GetType();
                        fields = GetFields<HIVE_CA_SociabilityDefaults>(currentType, cASociabilityInstance);
                        break;

                    case HIVE_Network_SociabilityDefaults networkSociabilityInstance:
                        currentType = networkSociabilityInstance.GetType();
                        fields = GetFields<HIVE_Network_SociabilityDefaults>(currentType, networkSociabilityInstance);
                        break;


                    case HIVE_Physics_AgentInstance physicsAgentTypeInstance:
                        currentType = physicsAgentTypeInstance.GetType();
                        fields = GetFields<HIVE_Physics_AgentInstance>(currentType, physicsAgentTypeInstance);
                        break;

                    case HIVE_CA_AgentInstance cAAgentTypeInstance:
                        currentType = cAAgentTypeInstance.GetType();
                        fields = GetFields<HIVE_CA_AgentInstance>(currentType, cAAgentTypeInstance);
                        break;

                    case HIVE_Network_AgentInstance networkAgentTypeInstance:
                        currentType = networkAgentTypeInstance.GetType();
                        fields = GetFields<HIVE_Network_AgentInstance>(currentType, networkAgentTypeInstance);
                        break;


                    case HIVE_Physics_AgentType physicsAgentBlueprintInstance:
                        currentType = physicsAgentBlueprintInstance.GetType();
                        fields = GetFields<HIVE_Physics_AgentType>(currentType, physicsAgentBlueprintInstance);
                        break;

                    case HIVE_CA_AgentType cAAgentBlueprintInstance:
                        currentType = cAAgentBlueprintInstance.GetType();
                        fields = GetFields<HIVE_CA_AgentType>(currentType, cAAgentBlueprintInstance);
                        break;

                    case HIVE_Network_AgentType networkAgentBlueprintInstance:
                        currentType = networkAgentBlueprintInstance.GetType();
                        fields = GetFields<HIVE_Network_AgentType>(currentType, networkAgentBlueprintInstance);
                        break;


                    case HIVE_Physics_Environment physicsEnvironmentInstance:
                        currentType = physicsEnvironmentInstance.GetType();
                        fields = GetFields<HIVE_Physics_Environment>(currentType, physicsEnvironmentInstance);
                        break;

                    case HIVE_CA_Environment cAEnvironmentInstance:
                        currentType = cAEnvironmentInstance.GetType();
                        fields = GetFields<HIVE_CA_Environment>(currentType, cAEnvironmentInstance);
                        break;

                    case HIVE_Network_Environment networkEnvironmentInstance:
                        currentType = networkEnvironmentInstance.GetType();
                        fields = GetFields<HIVE_Network_Environment>(currentType, networkEnvironmentInstance);
                        break;


                    case HIVE_Physics_Program physicsProgramInstance:
                        currentType = physicsProgramInstance.GetType();
                        fields = GetFields<HIVE_Physics_Program>(currentType, physicsProgramInstance);
                        break;

                    case HIVE_CA_Program cAProgramInstance:
                        currentType = cAProgramInstance.GetType();
                        fields = GetFields<HIVE_CA_Program>(currentType, cAProgramInstance);
                        break;

                    case HIVE_Network_Program networkProgramInstance:
                        currentType = networkProgramInstance.GetType();
                        fields = GetFields<HIVE_Network_Program>(currentType, networkProgramInstance);
                        break;


                    case HIVE_Physics_Simulation physicsSimulationInstance:
                        currentType = physicsSimulationInstance.GetType();
                        fields = GetFields<HIVE_Physics_Simulation>(currentType, physicsSimulationInstance);
                        break;

                    case HIVE_CA_Simulation cASimulationInstance:
                        currentType = cASimulationInstance.GetType();
                        fields = GetFields<HIVE_CA_Simulation>(currentType, cASimulationInstance);
                        break;

                    case HIVE_Network_Simulation networkSimulationInstance:
                        currentType = networkSimulationInstance.GetType();
                        fields = GetFields<HIVE_Network_Simulation>(currentType, networkSimulationInstance);
                        break;


                    case HIVE_Physics_SimulationData physicsSimulationDataInstance:
                        currentType = physicsSimulationDataInstance.GetType();
                        fields = GetFields<HIVE_Physics_SimulationData>(currentType, physicsSimulationDataInstance);
                        break;

                    case HIVE_CA_SimulationData cASimulationDataInstance:
                        currentType = cASimulationDataInstance.GetType();
                        fields = GetFields<HIVE_CA_SimulationData>(currentType, cASimulationDataInstance);
                        break;

                    case HIVE_Network_SimulationData networkSimulationDataInstance:
                        currentType = networkSimulationDataInstance.GetType();
                        fields = GetFields<HIVE_Network_SimulationData>(currentType, networkSimulationDataInstance);
                        break;

                    // Handle GroundCellClass
                    case GroundCellClass groundCellClassInstance:
                        currentType = groundCellClassInstance.GetType();
                        fields = GetFields<GroundCellClass>(currentType, groundCellClassInstance);
                        break;

                    // Handle HIVE_PathNetwork
                    case HIVE_PathNetwork pathNetworkInstance:
                        currentType = pathNetworkInstance.GetType();
                        fields = GetFields<HIVE_PathNetwork>(currentType, pathNetworkInstance);
                        break;

                    // currentType stays null and fields stays empty, so this input adds no tuples.
                    default:
                        error = "Failed to identify input. Input is not a recognized H.I.V.E. Class";
                        break;
                }

                // Enforce that all types must be the same
                if (firstType == null)
                {
                    // When the first input is unrecognized, this stores null, and the next input
                    // then sets the type instead.
                    firstType = currentType; // Store the type of the first valid object
                }
                else if (firstType != currentType)
                {
                    // An unrecognized input after a recognized one also lands here, because its
                    // null currentType differs from firstType. Returning null drops the branches
                    // gathered so far, while firstType still holds the first type.
                    consistentTypeFlag = false; // Set type inconsistency flag
                    error = $"Type mismatch detected! Multiple types found: {firstType}, {currentType}";
                    return null;
                }

                if (consistentTypeFlag)
                {
                    // index advances for every input that gets past the type check, so branch
                    // numbers match input positions.
                    allProperties.AddRange(fields, new GH_Path(index));
                }

                index++;
            }

            // Return the DataTree with one branch of name/value pairs per input
            return allProperties;
        }

        /// <summary>
        /// Lists the public instance fields of type as (name, value) tuples read from castedInput,
        /// in the order reflection returns them. Properties and non-public fields are left out.
        /// Because the caller passes the runtime type, fields declared on a derived type are
        /// included even when T names a base.
        /// </summary>
        private static List<Tuple<string, object>> GetFields<T>(System.Type type, T castedInput)
        {
            var fields = new List<Tuple<string, object>>();

            var fieldsInfo = type.GetFields(BindingFlags.Public | BindingFlags.Instance);

            foreach (var fieldInfo in fieldsInfo)
            {
                object value = fieldInfo.GetValue(castedInput);
                var fieldTuple = new Tuple<string, object>(fieldInfo.Name, value);
                fields.Add(fieldTuple);
            }

            return fields;
        }



        public override string ToString()
        {
            // A fixed display label, whatever the object's state.
            return $"H.I.V.E. Deconstructor";
        }
    }
}
