/*
 * Turns a list of parameter descriptions into controllables of ten value kinds. InitControllables
 * first regenerates testParams from the per-kind counts when autoGenerate is set. It then walks
 * testParams in order, keeping an existing controllable when its id, group name and display name
 * all still match, and otherwise building a new one of the kind chosen by valueType. RebuildParams
 * passes that list to the base class's RebuildControllablesFrom, the Add methods append blank
 * descriptions, and MoveToContainer hands the whole set to another container.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UltimateCore
{
    public class TestControllablesSet : ControllablesSet
    {
        /// <summary>
        /// How many entries of each kind InitControllables generates when autoGenerate is on; with
        /// these defaults it produces ten floats, TestParamFloat0 to TestParamFloat9, and nothing
        /// else. A count of zero or less skips that kind's loop.
        /// </summary>
        public int autoGenerateIntCount = 0;
        public int autoGenerateFloatCount = 10;
        public int autoGenerateAngleCount = 0;
        public int autoGenerateBoolCount = 0;
        public int autoGenerateStringCount = 0;
        public int autoGenerateStringChooserCount = 0;
        public int autoGenerateVector2Count = 0;
        public int autoGenerateVector3Count = 0;
        public int autoGenerateVector4Count = 0;
        public int autoGenerateColorCount = 0;

        /// <summary>
        /// One parameter description that InitControllables turns into a controllable; marked
        /// serializable so Unity can store testParams with this object.
        /// </summary>
        [System.Serializable]
        public class TestParam
        {
            /// <summary>
            /// Kind code matched by the switch in InitControllables: 10 int, 20 float, 25 angle, 30
            /// bool, 40 string, 45 string chooser, 50, 60 and 70 for two-, three- and
            /// four-component vectors, 90 color. Any other value yields no controllable.
            /// </summary>
            public int valueType;
            public string id;
            public string displayName;
            /// <summary>
            /// Defaults to an empty group, which every generated entry keeps; it is one of the
            /// three fields compared when deciding whether an existing controllable can be reused.
            /// </summary>
            public string groupName = "";
        }

        /// <summary>
        /// Source list for InitControllables. With autoGenerate on it is replaced by a fresh list
        /// on every InitControllables call, so hand-made entries survive only while autoGenerate is
        /// off.
        /// </summary>
        public List<TestParam> testParams;

        public ControllablesSetContainer moveToContainer;

        /// <summary>
        /// Registers this set with moveToContainer through its AddControllablesSet; with no target
        /// set, nothing happens.
        /// </summary>
        public void MoveToContainer()
        {
            if (moveToContainer != null)
                moveToContainer.AddControllablesSet(this);
        }

        /// <summary>
        /// Each Add method appends a description with only valueType set, leaving id and display
        /// name to be filled in before the next rebuild; the codes are the ones the switch in
        /// InitControllables matches.
        /// </summary>
        public void AddIntParam()
        {
            TestParam testParam = new TestParam(); testParam.valueType = 10;
            testParams.Add(testParam);
        }
        public void AddFloatParam()
        {
            TestParam testParam = new TestParam(); testParam.valueType = 20;
            testParams.Add(testParam);
        }
        public void AddAngleParam()
        {
            TestParam testParam = new TestParam(); testParam.valueType = 25;
            testParams.Add(testParam);
        }
        public void AddBoolParam()
        {
            TestParam testParam = new TestParam(); testParam.valueType = 30;
            testParams.Add(testParam);
        }
        public void AddStringParam()
        {
            TestParam testParam = new TestParam(); testParam.valueType = 40;
            testParams.Add(testParam);
        }
        public void AddStringChooserParam()
        {
            TestParam testParam = new TestParam(); testParam.valueType = 45;
            testParams.Add(testParam);
        }
        public void AddVector2Param()
        {
            TestParam testParam = new TestParam(); testParam.valueType = 50;
            testParams.Add(testParam);
        }
        public void AddVector3Param()
        {
            TestParam testParam = new TestParam(); testParam.valueType = 60;
            testParams.Add(testParam);
        }
        public void AddVector4Param()
        {
            TestParam testParam = new TestParam(); testParam.valueType = 70;
            testParams.Add(testParam);
        }
        public void AddColorParam()
        {
            TestParam testParam = new TestParam(); testParam.valueType = 90;
            testParams.Add(testParam);
        }

        /// <summary>
        /// When true, InitControllables discards testParams and rebuilds it from the autoGenerate
        /// counts before creating controllables.
        /// </summary>
        public bool autoGenerate = true;

        /// <summary>
        /// Controllables from the previous InitControllables call; they form the pool reused by id,
        /// and this same list instance is refilled and returned each time.
        /// </summary>
        protected List<Controllable> controllablesList = new List<Controllable>();

        /// <summary>
        /// Recomputes the controllables and passes them to the base class, for example after
        /// editing testParams or the counts.
        /// </summary>
        public void RebuildParams() { RebuildControllablesFrom(InitControllables()); }
        /// <summary>
        /// Returns the controllables for the current testParams. The previous list is indexed by id
        /// and cleared, then each description either reuses its old controllable or gets a new one,
        /// so parameters whose id, group and name are unchanged keep the same object across
        /// rebuilds.
        /// </summary>
        protected override List<Controllable> InitControllables()
        {
            if (autoGenerate)
            {
                // Starts from an empty list, dropping existing and hand-added entries; the loops
                // below fill it kind by kind, all ints first and all colors last, which fixes the
                // order of the resulting controllables.
                testParams = new List<TestParam>();
                for (int i = 0; i < autoGenerateIntCount; i++)
                {
                    TestParam testParam = new TestParam(); testParam.valueType = 10;
                    // Ids and display names carry the kind and the loop index, so within one
                    // generation no two share an id; for i = 2 this gives id TestParamInt2 and
                    // display name Test Param Int 2.
                    testParam.id = "TestParamInt" + i;
                    testParam.displayName = "Test Param Int " + i;
                    testParams.Add(testParam);
                }
                for (int i = 0; i < autoGenerateFloatCount; i++)
                {
                    TestParam testParam = new TestParam(); testParam.valueType = 20;
                    testParam.id = "TestParamFloat" + i;
                    testParam.displayName = "Test Param Float " + i;
                    testParams.Add(testParam);
                }
                for (int i = 0; i < autoGenerateAngleCount; i++)
                {
                    TestParam testParam = new TestParam(); testParam.valueType = 25;
                    testParam.id = "TestParamAngle" + i;
                    testParam.displayName = "Test Param Angle " + i;
                    testParams.Add(testParam);
                }
                for (int i = 0; i < autoGenerateBoolCount; i++)
                {
                    TestParam testParam = new TestParam(); testParam.valueType = 30;
                    testParam.id = "TestParamBool" + i;
                    testParam.displayName = "Test Param Bool " + i;
                    testParams.Add(testParam);
                }
                for (int i = 0; i < autoGenerateStringCount; i++)
                {
                    TestParam testParam = new TestParam(); testParam.valueType = 40;
                    testParam.id = "TestParamString" + i;
                    testParam.displayName = "Test Param String " + i;
                    testParams.Add(testParam);
                }
                for (int i = 0; i < autoGenerateStringChooserCount; i++)
                {
                    TestParam testParam = new TestParam(); testParam.valueType = 45;
                    testParam.id = "TestParamStringChooser" + i;
                    testParam.displayName = "Test Param StringChooser " + i;
                    testParams.Add(testParam);
                }
                for (int i = 0; i < autoGenerateVector2Count; i++)
                {
                    TestParam testParam = new TestParam(); testParam.valueType = 50;
                    testParam.id = "TestParamVector2" + i;
                    testParam.displayName = "Test Param Vector2 " + i;
                    testParams.Add(testParam);
                }
                for (int i = 0; i < autoGenerateVector3Count; i++)
                {
                    TestParam testParam = new TestParam(); testParam.valueType = 60;
                    testParam.id = "TestParamVector3" + i;
                    testParam.displayName = "Test Param Vector3 " + i;
                    testParams.Add(testParam);
                }
                for (int i = 0; i < autoGenerateVector4Count; i++)
                {
                    TestParam testParam = new TestParam(); testParam.valueType = 70;
                    testParam.id = "TestParamVector4" + i;
                    testParam.displayName = "Test Param Vector4 " + i;
                    testParams.Add(testParam);
                }
                for (int i = 0; i < autoGenerateColorCount; i++)
                {
                    TestParam testParam = new TestParam(); testParam.valueType = 90;
                    testParam.id = "TestParamColor" + i;
                    testParam.displayName = "Test Param Color " + i;
                    testParams.Add(testParam);
                }
            }

            // Old controllables keyed by id so each description can find its predecessor directly;
            // Dictionary.Add throws if two of them share an id, so ids in the list must stay
            // unique.
            var currentControllablesDic = new Dictionary<string, Controllable>();
            foreach (var controllable in controllablesList)
            {
                currentControllablesDic.Add(controllable.Id, controllable);
            }

            // Cleared only after indexing, since from here the dictionary holds the old entries;
            // any old controllable not matched below is dropped from the set.
            controllablesList.Clear();

            // Output order follows testParams, not the previous list.
            foreach (var testParam in testParams)
            {
                Controllable existingControllable;
                // Reuse needs id, group name and display name to match; valueType is not compared,
                // so changing only an entry's kind keeps the old controllable. A renamed or
                // regrouped entry gets a new controllable with its default value.
                if (currentControllablesDic.TryGetValue(testParam.id, out existingControllable) &&
                    existingControllable.GroupName == testParam.groupName && existingControllable.DisplayName == testParam.displayName)
                {
                    controllablesList.Add(existingControllable);
                }
                else
                {
                    // Each case builds the param type for its code with this set as owner, the
                    // description's id, display name and group, and a zero, false, empty or white
                    // starting value; codes with no case add nothing.
                    switch (testParam.valueType)
                    {
                        case 10:
                            {
                                ParamInt paramInt = new ParamInt(
                                                                this,
                                                                testParam.id,
                                                                "TestType",
                                                                testParam.displayName,
                                                                0,
                                                                testParam.groupName);
                                controllablesList.Add(paramInt);
                                break;
                            }
                        case 20:
                            {
                                ParamFloat paramFloat = new ParamFloat(
                                                                this,
                                                                testParam.id,
                                                                "TestType",
                                                                testParam.displayName,
                                                                0f,
                                                                2,
                                                                testParam.groupName);
                                controllablesList.Add(paramFloat);
                                break;
                            }
                        case 25:
                            {
                                ParamAngle paramAngle = new ParamAngle(
                                                                this,
                                                                testParam.id,
                                                                "TestType",
                                                                testParam.displayName,
                                                                0f,
                                                                1,
                                                                testParam.groupName);
                                controllablesList.Add(paramAngle);
                                break;
                            }
                        case 30:
                            {
                                ParamBool paramBool = new ParamBool(
                                                                   this,
                                                                   testParam.id,
                                                                   "TestType",
                                                                   testParam.displayName,
                                                                   false,
                                                                   testParam.groupName);
                                controllablesList.Add(paramBool);
                                break;
                            }
                        case 40:
                            {
                                ParamString paramStr = new ParamString(this,
                                                                        testParam.id,
                                                                        "TestType",
                                                                        testParam.displayName,
                                                                        "",
                                                                        testParam.groupName);
                                controllablesList.Add(paramStr);
                                break;
                            }
                        case 45:
                            {
                                // Fixed options Choice 1 through Choice 50, since i runs 0 to 49
                                // and the label adds one; the initial value is empty rather than
                                // one of these options.
                                var choices = new List<string>();
                                for (int i = 0; i < 50; i++)
                                {
                                    choices.Add("Choice " + (i + 1));
                                }

                                ParamStringChooser paramStr = new ParamStringChooser(this,
                                                                        testParam.id,
                                                                        "TestType",
                                                                        testParam.displayName,
                                                                        "",
                                                                        choices,
                                                                        testParam.groupName);
                                controllablesList.Add(paramStr);
                                break;
                            }
                        case 50:
                            {
                                // maxDecimalCounts is passed by name while the group name after it
                                // stays positional, which C# accepts only because the named
                                // argument sits in its own position; reordering these arguments
                                // would not compile.
                                ParamVector2 paramVector2 = new ParamVector2(this,
                                                                    testParam.id,
                                                                    "TestType",
                                                                    testParam.displayName,
                                                                    Vector2.zero,
                                                                    maxDecimalCounts: 3,
                                                                    testParam.groupName);
                                controllablesList.Add(paramVector2);
                                break;
                            }
                        case 60:
                            {
                                ParamVector3 paramVector3 = new ParamVector3(this,
                                                                    testParam.id,
                                                                    "TestType",
                                                                    testParam.displayName,
                                                                    Vector3.zero,
                                                                    maxDecimalCounts: 3,
                                                                    testParam.groupName);
                                controllablesList.Add(paramVector3);
                                break;
                            }
                        case 70:
                            {
                                ParamVector4 paramVector4 = new ParamVector4(this,
                                                                    testParam.id,
                                                                    "TestType",
                                                                    testParam.displayName,
                                                                    Vector4.zero,
                                                                    maxDecimalCounts: 3,
                                                                    testParam.groupName);
                                controllablesList.Add(paramVector4);
                                break;
                            }
                        case 90:
                            {
                                // Colors start white instead of at a zero value like the other
                                // kinds.
                                ParamColor paramColor = new ParamColor(this,
                                                                        testParam.id,
                                                                        "TestType",
                                                                        testParam.displayName,
                                                                        Color.white,
                                                                        testParam.groupName);
                                controllablesList.Add(paramColor);
                                break;
                            }
                    }
                }
            }

            // Returns the field itself, so later calls clear and refill the same list the caller
            // received.
            return controllablesList;
        }
    }
}
