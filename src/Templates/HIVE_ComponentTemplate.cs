/*
 * Provides a shared base for Grasshopper components. It holds static logging, benchmarking and a
 * colour palette, plus per-instance state for a step-driven simulation (mode, play and step
 * flags), recording options and agent display settings. PlaySimulation, PauseSimulation and
 * StepSimulation schedule a Grasshopper solution and change the flags inside its callback, so the
 * next solve sees the new state. Two Eto dialogs edit this state. OpenVisibilitySettings binds
 * colour pickers and a size stepper directly to fields. OpenHIVESettings builds a sidebar window
 * whose navigation buttons show one content page at a time through NavigationControlActions. Both
 * dialogs check the same _EtoFormsUI._FormOpen flag before showing a window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Kernel;
using HIVE.Properties;
using HIVE.UIUX;
using HIVE.Utilities;
using Rhino;
using Rhino.Geometry;
using Image = Eto.Drawing.Image;
using Point = Eto.Drawing.Point;

namespace HIVE.Templates
{
    /// <summary>
    /// Abstract base for derived components. Each instance owns its own recorder, dialog helper,
    /// display settings and simulation flags, while the logger, benchmark, version string and
    /// palette are static and shared by every instance.
    /// </summary>
    public abstract class HIVE_ComponentTemplate : GH_Component
    {
        // ******** STATIC VARIABLES FOR LOGGING AND BENCHMARKING ********
        // Creates a static instance of the Logger and Benchmark internally for the whole template
        internal static readonly Logger _Logger = new Logger(false, false);
        /// <summary>
        /// Like the logger above, this is static, so timings from all derived components collect in
        /// one benchmark object rather than one per component.
        /// </summary>
        internal static readonly Benchmark _Benchmark = new Benchmark();

        // Returns the current version of HIVE
        internal static readonly string _HIVEVersion = "v1.0.2";


        // ******** STATIC VARIABLES FOR COLORS AND MODES ********

        // List of colors for HIVE theme, to be used whenever we need to get just one color for something
        internal static readonly List<System.Drawing.Color> _HIVEColors = new List<System.Drawing.Color>()
        {
            System.Drawing.Color.FromArgb(0, 95, 115), // --ocean-deep
            System.Drawing.Color.FromArgb(10, 147, 150), // --lagoon-blue
            System.Drawing.Color.FromArgb(148, 210, 189), // --sea-mist
            System.Drawing.Color.FromArgb(233, 216, 166), // --sand-dune
            System.Drawing.Color.FromArgb(238, 155, 0), // --sun-shell
            System.Drawing.Color.FromArgb(202, 103, 2), // --terracotta
            System.Drawing.Color.FromArgb(187, 62, 3), // --coral-ember
            System.Drawing.Color.FromArgb(174, 32, 18) // --red-seagrape
        };


        // ******** PRIVATE VARIABLES FOR RECORDING ********

        // Creates an internal instance of the Recorder with properties that are constant only across this component
        internal string _RhinoUnits;
        internal string _ComponentName;
        /// <summary>
        /// Each component owns its recorder. The recording page's toggles read and write its
        /// _IsRecording, _ExportFrames and _CreateGIF flags directly, and ToggleRecorder flips
        /// _IsRecording.
        /// </summary>
        internal Recorder _Recorder = new Recorder();


        // ******** PRIVATE VARIABLES FOR EtoUI ********

        // Create an instance of custom Eto.Forms UI for this independent component
        internal EtoFormsUI _EtoFormsUI = new EtoFormsUI();


        // ******** BOOLEAN VARIABLES FOR MODES ********

        // Variables to keep track of play/pause and step control
        internal string _ModeText = "Step-Solver Mode";
        /// <summary>
        /// Replaced live by the colour pickers in OpenVisibilitySettings, via
        /// ConvertEtoColortoSystemColor.
        /// </summary>
        internal System.Drawing.Color _MovingAgentColor = System.Drawing.Color.Blue;
        internal System.Drawing.Color _SocializingAgentColor = System.Drawing.Color.OrangeRed;
        internal System.Drawing.Color _DestinationAgentColor = System.Drawing.Color.Black;
        /// <summary>
        /// Edited by the numeric stepper in OpenVisibilitySettings, which also redraws the active
        /// document's views after each change.
        /// </summary>
        internal float _AgentSize = 1.5f;
        internal int _MinimumValue = 0;
        internal int _MaximumValue = 100;
        internal int _Iteration = 0;
        internal int _MaxIterations = 100;

        /// <summary>
        /// Gates all three simulation helpers: while this is false, PlaySimulation, PauseSimulation
        /// and StepSimulation return without scheduling anything.
        /// </summary>
        internal bool _Mode = false;
        /// <summary>
        /// Starts true, so in step mode the simulation counts as playing, and PauseSimulation must
        /// run before StepSimulation or PlaySimulation will act.
        /// </summary>
        internal bool _Play = true;
        /// <summary>
        /// Set to true only by StepSimulation's scheduled callback in this code; nothing here sets
        /// it back to false.
        /// </summary>
        internal bool _Step = false;

        // Private variables for EtoUI
        private List<TableLayout> _Pages = new List<TableLayout>();
        /// <summary>
        /// Together with _Pages, filled by the Create* layout and navigation helpers.
        /// NavigationControlActions walks _Pages to match IDs and this list to clear every button's
        /// selection, and OpenHIVESettings empties both before rebuilding.
        /// </summary>
        private List<CustomButton> _NavigationButtons = new List<CustomButton>();



        // ******** CONSTRUCTOR ********

        public HIVE_ComponentTemplate(string name, string nickname, string description,
            string category, string subCategory) :
            base(name, nickname, description, category, subCategory)
        {

        }
        #region Override Methods

        /// <summary>
        /// Adds nothing beyond the base behaviour; a derived class can override it further.
        /// </summary>
        public override void ComputeData()
        {
            base.ComputeData();
        }

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
        }

        /// <summary>
        /// Grasshopper uses this box to size the viewport region for preview. It is the union of
        /// the boxes of the parameters that can preview.
        /// </summary>
        public override BoundingBox ClippingBox
        {
            get
            {
                // Starting from Empty means a component with no previewable parameters returns an
                // empty box.
                BoundingBox clippingBox = BoundingBox.Empty;

                foreach (var param in Params.OfType<IGH_PreviewObject>())
                {
                    // Parameters that cannot preview are skipped, so their geometry does not
                    // enlarge the box.
                    if (!param.IsPreviewCapable) continue;
                    clippingBox.Union(param.ClippingBox);
                }

                return clippingBox;
            }
        }
        #endregion

        #region Override Abstract Methods

        #region Control UI Methods

        /// <summary>
        /// Fixed at true, so Grasshopper treats the component as drawing preview geometry and
        /// consults ClippingBox.
        /// </summary>
        public override bool IsPreviewCapable
        {
            get { return true; }
        }
        #endregion
        #endregion


        #region Helper Functions

        protected string GetVersion()
        {
            // With the field as declared, this yields "H.I.V.E. v1.0.2".
            return $"H.I.V.E. {_HIVEVersion}";
        }

        #region Setting Helpers

        /// <summary>
        /// Maps the model unit system to a display name for the recorder or the UI.
        /// </summary>
        protected string GetUnits()
        {
            // Reads RhinoDoc.ActiveDoc at call time, so the result follows whichever document is
            // active when called.
            switch (RhinoDoc.ActiveDoc.ModelUnitSystem)
            {
                // Only four systems are matched. Centimetres, kilometres or any other unit fall
                // through to the final null, so callers must handle a null result.
                case UnitSystem.Millimeters:
                    return "Millimeters";
                case UnitSystem.Meters:
                    return "Meters";
                case UnitSystem.Inches:
                    return "Inches";
                case UnitSystem.Feet:
                    return "Feet";
            }
            // If none of these match, return null
            return null;
        }

        /// <summary>
        /// Copies each channel as a 0–255 integer from Eto's Ab, Rb, Gb and Bb. For example, an
        /// opaque Eto colour with red at 1.0 gives alpha 255 and red 255. Alpha is carried over, so
        /// a translucent pick stays translucent.
        /// </summary>
        protected System.Drawing.Color ConvertEtoColortoSystemColor(Eto.Drawing.Color color)
        {
            int alpha = color.Ab;
            int red = color.Rb;
            int green = color.Gb;
            int blue = color.Bb;

            // FromArgb takes alpha first, matching the order in which the four values were read
            // above.
            return System.Drawing.Color.FromArgb(alpha, red, green, blue);
        }
        #endregion

        #region Component Control Helpers

        #region Simulation Control Helpers
        /// <summary>
        /// Resumes a paused simulation. It does nothing unless step mode is on and the simulation
        /// is currently paused.
        /// </summary>
        protected void PlaySimulation()
        {
            if (_Mode && !_Play)
            {
                // OnPingDocument returns null when the component is not on a document, in which
                // case nothing is scheduled.
                GH_Document ghDoc = OnPingDocument();
                if (ghDoc != null)
                {
                    // 100 is the time in ms to wait before calling the custom expire
                    ghDoc.ScheduleSolution(100, (GH_Document SwitchMode) =>
                    {
                        // The flag changes inside the scheduled callback, which Grasshopper runs
                        // before the next solution starts, so the value never changes in the
                        // middle of a solve.
                        _Play = true;
                        // Passing false expires the component without requesting a new solution,
                        // because the scheduled solution already performs that recompute.
                        ExpireSolution(false);
                    });
                }
            }
        }

        /// <summary>
        /// Mirror of PlaySimulation: it acts only in step mode while playing, and sets _Play to
        /// false in a solution scheduled 100 ms later.
        /// </summary>
        protected void PauseSimulation()
        {
            if (_Mode && _Play)
            {
                GH_Document ghDoc = OnPingDocument();
                if (ghDoc != null)
                {
                    // 100 is the time in ms to wait before calling the custom expire
                    ghDoc.ScheduleSolution(100, (GH_Document SwitchMode) =>
                    {
                        _Play = false;
                        ExpireSolution(false);
                    });
                }
            }
        }

        /// <summary>
        /// Requests a single advance. It acts only while paused, so a step request during play is
        /// ignored.
        /// </summary>
        protected void StepSimulation()
        {
            if (_Mode && !_Play)
            {
                GH_Document ghDoc = OnPingDocument();
                if (ghDoc != null)
                {
                    // 100 is the time in ms to wait before calling the custom expire
                    ghDoc.ScheduleSolution(100, (GH_Document SwitchMode) =>
                    {
                        // Only _Step is set and _Play stays false, so after the scheduled solution
                        // the component is still paused.
                        _Step = true;
                        ExpireSolution(false);
                    });
                }
            }
        }
        #endregion

        #region Simulation Recording Helpers

        /// <summary>
        /// Flips recording on or off. Unlike the Enable Recording toggle in the settings window, it
        /// leaves the export and GIF flags unchanged.
        /// </summary>
        protected void ToggleRecorder()
        {
            _Recorder._IsRecording = !_Recorder._IsRecording;
        }

        #endregion

        #endregion

        #region Settings Dialog Helpers

        /// <summary>
        /// Builds a small window for agent colours and size. Each control writes straight into its
        /// field as the value changes, so there is no separate apply step.
        /// </summary>
        protected void OpenVisibilitySettings()
        {

            // Create the Eto form
            var settingsForm = _EtoFormsUI.CreateEtoForm("Visibility Settings", 400, 225);

            // Visualization Settings
            // Moving Agent Color
            var movingAgentColorLabel = _EtoFormsUI.CreateEtoLabel("Moving Agent Color");
            // The picker starts at the current field value, so reopening the window shows the last
            // chosen colour.
            var movingColorPicker = _EtoFormsUI.CreateEtoColorPicker(_MovingAgentColor);
            movingColorPicker.ValueChanged += (sender, e) =>
            {
                // Runs on every ValueChanged, so intermediate picks are also stored.
                _MovingAgentColor = ConvertEtoColortoSystemColor(movingColorPicker.Value);
            };

            // Socializing Agent Color
            var socializingAgentColorLabel = _EtoFormsUI.CreateEtoLabel("Socializing Agent Color");
            var socializingColorPicker = _EtoFormsUI.CreateEtoColorPicker(_SocializingAgentColor);
            socializingColorPicker.ValueChanged += (sender, e) =>
            {
                _SocializingAgentColor = ConvertEtoColortoSystemColor(socializingColorPicker.Value);
            };

            // Agent Size
            var agentSizeLabel = _EtoFormsUI.CreateEtoLabel("Agent Size");
            var agentSizeStepper = _EtoFormsUI.CreateEtoNumericStepper(_AgentSize);
            agentSizeStepper.ValueChanged += (sender, e) =>
            {
                _AgentSize = (float)agentSizeStepper.Value;
                // The redraw makes the new size visible at once. The colour pickers do not request
                // a redraw, so a colour change appears on the next redraw from elsewhere.
                RhinoDoc.ActiveDoc.Views.Redraw();
            };

            // In each row, the ScaleWidth empty cells on both ends take the spare width, which
            // centres the label and control between them.
            var contentLayout = new TableLayout
            {
                Padding = new Eto.Drawing.Padding(10),
                Spacing = new Eto.Drawing.Size(10, 10),
                Rows =
                        {
                            // Row 1: Colors
                            new TableRow(new TableCell(){ScaleWidth = true},movingAgentColorLabel, movingColorPicker,new TableCell(){ScaleWidth = true}),
                            // Row 2:
                            new TableRow(new TableCell(){ScaleWidth = true}, socializingAgentColorLabel, socializingColorPicker,new TableCell(){ScaleWidth = true}),
                            // Row 3:
                            new TableRow(new TableCell(){ScaleWidth = true}, agentSizeLabel, agentSizeStepper, new TableCell(){ScaleWidth = true})
                        },
            };

            // The same centring trick wraps the group box. The trailing row holds only a scaling
            // cell below it.
            var mainLayout = new TableLayout
            {
                Padding = new Eto.Drawing.Padding(10),
                Spacing = new Eto.Drawing.Size(10, 10),
                Rows =
                        {
                            new TableRow(new TableCell(){ScaleWidth = true}, _EtoFormsUI.CreateGroupBox("Display Settings", contentLayout), new TableCell(){ScaleWidth = true}),
                            new TableRow(new TableCell(){ScaleWidth = true})
            }
            };

            // Display form
            settingsForm.Content = mainLayout;

            // The window is built on every call but shown only while the shared _FormOpen flag is
            // false; the flag is set right after showing.
            if (!_EtoFormsUI._FormOpen)
            {
                settingsForm.Show();
                _EtoFormsUI._FormOpen = true;
            }
        }

        /// <summary>
        /// Builds the main settings window. It has a coloured sidebar of navigation buttons, close
        /// and minimize buttons at the top right, and four content pages stacked at the same spot,
        /// of which at most one is visible.
        /// </summary>
        protected void OpenHIVESettings()
        {
            if (_EtoFormsUI._FormOpen) return; // the open window keeps its pages and buttons

            // Clear
            _Pages.Clear();
            // The Create* helpers below append to both lists. Clearing them first keeps pages and
            // buttons from an earlier window out of NavigationControlActions.
            _NavigationButtons.Clear();

            // ****** Layout Dimensions ******
            int panelWidth = 389;
            int panelHeight = 700;
            // 0.90 × 700 = 630 pixels, the height passed to the main panel, the sidebar and the
            // pixel layout.
            int mainPanelHeight = (int)(0.90 * panelHeight);
            int mainPanelPadding = 10;
            int mainPanelVerticalSpacing = 10;
            int topControlPadding = mainPanelPadding;
            int rightControlPadding = mainPanelPadding;
            int buttonSpacing = 8;
            int sidebarVerticalPadding = 10;
            // With buttonSpacing 8, the sidebar buttons come out 57 − 2 × 8 = 41 pixels square.
            int sidebarWidth = 57;
            float cornerRadius = 5;

            #region Main Form
            // Create Eto Form
            var settingsForm = _EtoFormsUI.CreateEtoForm("H.I.V.E. Settings", panelWidth, panelHeight);

            // Main panel for the control dialog
            var mainPanel = new CustomPanel(panelWidth, mainPanelHeight, cornerRadius);

            // Bottom Label
            var divisionLabel = _EtoFormsUI.CreateEtoLabel("© 2025 by H.I.V.E.", GraphicStandards._StandardFont, GraphicStandards._EtoTextColorGrey);

            // Sidebar Panel
            var sideBarPanel = new CustomPanel(sidebarWidth, mainPanelHeight, 0)
            {
                _NWCornerRadius = cornerRadius,
                _SWCornerRadius = cornerRadius,
                _BorderThickness = 0,
                _BackgroundColor = GraphicStandards._HIVEColors[0]
            };

            // Content layout to set locations of buttons
            var mainContentLayout = new PixelLayout()
            {
                Width = panelWidth,
                Height = mainPanelHeight,
                BackgroundColor = Colors.Transparent
            };

            // Add the navigation panel's location to the content layout
            mainContentLayout.Add(mainPanel, 0, 0);
            // Both panels share the origin (0, 0), so the sidebar lies over the left 57 pixels of
            // the main panel.
            mainContentLayout.Add(sideBarPanel, 0, 0);
            // The footer label starts just right of the sidebar, at x = 57 + 10 = 67. Its bottom
            // edge sits 10 pixels above the main panel's bottom, computed from the label's
            // preferred height.
            mainContentLayout.Add(divisionLabel, sidebarWidth + topControlPadding, mainPanel.Height - (mainPanelVerticalSpacing + (int)divisionLabel.GetPreferredSize().Height));
            #endregion

            #region Create Content and Navigation Buttons
            // Argument order matters here: sidebarVerticalPadding (10) becomes the gap between
            // buttons, and mainPanelPadding (10) is the offset of the first button from the top.
            List<CustomButton> navigationButtons
                = CreateTopNavigationButtons(mainContentLayout, sideBarPanel, sidebarWidth, cornerRadius, buttonSpacing, sidebarVerticalPadding, mainPanelPadding);
            // Here mainPanelVerticalSpacing (10) becomes the gap between the sidebar's bottom edge
            // and the lowest button.
            List<CustomButton> bottomNavigationButtons
                = CreateBottomNavigationButtons(mainContentLayout, sideBarPanel, sidebarWidth, cornerRadius, buttonSpacing, sidebarVerticalPadding, mainPanelVerticalSpacing);
            List<CustomButton> utilityButtons = CreateUtilityButtons(settingsForm, mainContentLayout, mainPanel, mainPanelPadding, rightControlPadding, buttonSpacing);

            // Pages are created in this order, which is their order in _Pages. Every page starts
            // hidden, so the content area stays empty until a navigation button is clicked.
            var visualizationContentLayout = CreateVisualizationLayout(mainContentLayout, mainPanel, sidebarWidth, mainPanelPadding, mainPanelVerticalSpacing, rightControlPadding, topControlPadding);
            var recordingContentLayout = CreateRecordingLayout(mainContentLayout, mainPanel, sidebarWidth, mainPanelPadding, mainPanelVerticalSpacing, rightControlPadding, topControlPadding, cornerRadius);
            var aiContentLayout = CreateAILayout(mainContentLayout, mainPanel, sidebarWidth, mainPanelPadding, mainPanelVerticalSpacing, rightControlPadding, topControlPadding);
            var utilitiesContentLayout = CreateHelpLayout(mainContentLayout, mainPanel, sidebarWidth, mainPanelPadding, mainPanelVerticalSpacing, rightControlPadding, topControlPadding);

            settingsForm.Content = mainContentLayout;

            // After the early return at the top, the flag is false here, so the window is shown
            // and the flag then set.
            if (!_EtoFormsUI._FormOpen)
            {
                settingsForm.Show();
                _EtoFormsUI._FormOpen = true;
            }

            #endregion
        }
        #endregion
        #region Settings Dialog Layout Helpers
        /// <summary>
        /// Creates the four upper sidebar buttons from parallel lists of icons, actions and
        /// tooltips. Every list is indexed by the same i, so all of them must keep the same length
        /// and order.
        /// </summary>
        private List<CustomButton> CreateTopNavigationButtons(PixelLayout mainContentLayout, CustomPanel navigationPanel, int navigationPanelWidth, float cornerRadius,
            int horizontalSpacing, int verticalSpacing, int topPadding)
        {
            // Setup
            int buttonSize = navigationPanelWidth - (2 * horizontalSpacing);

            // Each button gets a base, a clicked and a hover bitmap, converted to Eto bitmaps when
            // the button is built.
            var icons = new List<System.Drawing.Bitmap>()
            {
                Resources.Visibility_BaseIcon,
                Resources.Recording_BaseIcon,
                Resources.AI_BaseIcon,
                Resources.Help_BaseIcon
            };

            var iconsClicked = new List<System.Drawing.Bitmap>()
            {
                 Resources.Visibility_ClickedIcon,
                Resources.Recording_ClickedIcon,
                Resources.AI_ClickedIcon,
                Resources.Help_ClickedIcon
            };

            var iconsHovered = new List<System.Drawing.Bitmap>()
            {
				Resources.Visibility_HoverIcon,
				Resources.Recording_HoverIcon,
				Resources.AI_HoverIcon,
				Resources.Help_HoverIcon
			};

            // Each action switches the visible page by ID. Entry i pairs with icon i and tooltip
            // i.
            List<Action> buttonActions = new List<Action>()
            {
                ShowVisualizationLayout,
                ShowRecordingLayout,
                ShowAILayout,
                ShowHelpLayout
            };

            List<string> tooltips = new List<string>()
            {
                "Visualization Settings",
                "Recording Settings",
                "AI",
                "Help"
            };

            var buttons = new List<CustomButton>();

            // Add Navigation Buttons
            for (int i = 0; i < icons.Count; i++)
            {
                int localIndex = i; // Capture the current index correctly

                var button = new CustomButton(buttonSize, buttonSize, icons[localIndex].ConvertToEtoBitmap(), iconsClicked[localIndex].ConvertToEtoBitmap(), iconsHovered[localIndex].ConvertToEtoBitmap(), cornerRadius)
                {
                    _BackgroundColor = Colors.Transparent,
                    _BorderColor = Colors.White,
                    ToolTip = tooltips[localIndex],
                };

                // The entries are method groups, so none is null here; the check matters only if a
                // null entry is placed in the list.
                Action buttonAction = buttonActions[localIndex];

                if (buttonAction != null)
                {
                    // The order inside the handler matters. The action first clears _Selected on
                    // every button through NavigationControlActions, and then this button is
                    // marked, leaving it as the only selected one.
                    button.Click += (sender, e) =>
                    {
                        // Invoke the corresponding action
                        buttonAction();

                        // Manage Exclusive Reference Layout for the buttons
                        button._Selected = true;
                    };
                }

                buttons.Add(button);

                // Centred horizontally at (57 − 41) / 2 = 8 and stacked down from the top padding.
                // With 41-pixel buttons and 10-pixel gaps, y is 10, 61, 112 and 163 for i = 0 to
                // 3.
                mainContentLayout.Add(button, (navigationPanel.Width - buttonSize) / 2, topPadding + localIndex * (buttonSize + verticalSpacing));

                // Added to the field as well as to the returned list, so NavigationControlActions
                // can reach it.
                _NavigationButtons.Add(button);
            }

            return buttons;
        }

        /// <summary>
        /// Same pattern as the top buttons, but with two buttons stacked upward from the sidebar's
        /// bottom edge.
        /// </summary>
        private List<CustomButton> CreateBottomNavigationButtons(PixelLayout mainContentLayout, CustomPanel navigationPanel, int navigationPanelWidth, float cornerRadius,
    int horizontalSpacing, int verticalSpacing, int bottomPadding)
        {
            // Setup
            int buttonSize = navigationPanelWidth - (2 * horizontalSpacing);

            var icons = new List<System.Drawing.Bitmap>()
            {
                Resources.HIVELogo_Icon,
                Resources.Settings_BaseIcon,
            };

            var iconsClicked = new List<System.Drawing.Bitmap>()
            {
                Resources.HIVELogo_ClickedIcon,
				 Resources.Settings_ClickedIcon
			};

            var iconsHovered = new List<System.Drawing.Bitmap>()
			{
				Resources.HIVELogo_HoverIcon,
				Resources.Settings_HoverIcon
			};

            // LaunchHIVEWebsite does not go through NavigationControlActions, so clicking that
            // button switches no page and clears no other selection.
            List<Action> buttonActions = new List<Action>()
            {
                LaunchHIVEWebsite,
                ShowUtilitiesLayout,
			};

            List<string> tooltips = new List<string>()
            {
                "H.I.V.E. Website",
				"Utilities"
			};

            var buttons = new List<CustomButton>();

            // Add Navigation Buttons
            for (int i = 0; i < icons.Count; i++)
            {
                int localIndex = i; // Capture the current index correctly

                var button = new CustomButton(buttonSize, buttonSize, icons[localIndex].ConvertToEtoBitmap(), iconsClicked[localIndex].ConvertToEtoBitmap(), iconsHovered[localIndex].ConvertToEtoBitmap(), cornerRadius)
                {
                    _BackgroundColor = Colors.Transparent,
                    _BorderColor = Colors.White,
                    ToolTip = tooltips[localIndex],
                };

                Action buttonAction = buttonActions[localIndex];

                if (buttonAction != null)
                {
                    button.Click += (sender, e) =>
                    {
                        // Invoke the corresponding action
                        buttonAction();

                        // Manage Exclusive Reference Layout for the buttons
                        button._Selected = true;
                    };
                }

                buttons.Add(button);

                // Index 0 sits lowest. For a 630-pixel sidebar, y = 630 − 10 − 41 = 579 for i = 0,
                // and 579 − 51 = 528 for i = 1.
                mainContentLayout.Add(button, (navigationPanel.Width - buttonSize) / 2, navigationPanel.Height - bottomPadding - buttonSize - localIndex * (buttonSize + verticalSpacing));

                _NavigationButtons.Add(button);
            }
            return buttons;
        }

        /// <summary>
        /// Adds 15-pixel close and minimize buttons aligned to the top-right corner of the main
        /// panel.
        /// </summary>
        private List<CustomButton> CreateUtilityButtons(Form settingsForm, PixelLayout mainContentLayout, CustomPanel mainPanel, int topPadding, int rightPadding, int horizontalSpacing)
        {
            // Setup
            var buttons = new List<CustomButton>();

            var closeButton = new CustomButton(15, 15, "X", 5)
            {
                _BackgroundColor = GraphicStandards._HIVEColors[6]
            };
            closeButton.Click += (sender, e) =>
            {
                // Resetting _FormOpen here lets either settings dialog be shown again.
                settingsForm.Close();
                _EtoFormsUI._FormOpen = false;
            };

            var minimizeButton = new CustomButton(15, 15, "–", 5)
            {
                _BackgroundColor = GraphicStandards._HIVEColors[4]
            };
            minimizeButton.Click += (sender, e) =>
            {
                settingsForm.Minimize();
            };

            buttons.Add(closeButton);
            buttons.Add(minimizeButton);

            // Inset from the right edge by rightPadding. For a 389-pixel panel, x = 389 − 15 − 10
            // = 364.
            mainContentLayout.Add(closeButton, mainPanel.Width - closeButton.Width - rightPadding, topPadding);
            // Placed left of the close button with an 8-pixel gap: 389 − 15 − 15 − 10 − 8 = 341.
            mainContentLayout.Add(minimizeButton, mainPanel.Width - closeButton.Width - minimizeButton.Width - rightPadding - horizontalSpacing, topPadding);

            return buttons;
        }

        /// <summary>
        /// Builds the recording page with three toggles that mirror the recorder's flags. The
        /// export and render toggles depend on the enable toggle.
        /// </summary>
        private TableLayout CreateRecordingLayout(PixelLayout mainContentLayout, CustomPanel mainPanel, int navigationPanelWidth, int topPadding, int bottomPadding, int rightPadding, int leftPadding, float buttonCornerRadius)
        {
            // Setup
            int contentLayoutWidth = mainPanel.Width - (navigationPanelWidth + rightPadding + leftPadding);
            // With the values OpenHIVESettings passes, the page is 389 − (57 + 10 + 10) = 312 wide
            // and 630 − (3 × 10 + 10) = 590 tall. The 3 × topPadding matches the vertical offset
            // used when the page is placed.
            int contentLayoutHeight = mainPanel.Height - ((3 * topPadding) + bottomPadding);

            int buttonWidth = 40;
            int buttonHeight = 20;

            // Content Header
            var recordingHeader = _EtoFormsUI.CreateEtoLabel("Record Simulation", GraphicStandards._TitleFont);
            var recordingDescription = _EtoFormsUI.CreateEtoLabel("Automatically capture each simulation frame and export as an animated GIF or a series of high-resolution images. This feature helps visualize simulation behavior over time, ideal for documentation or sharing. No external tools required—just enable recording and export directly from Grasshopper using the controls above.", GraphicStandards._StandardFont);
            // The description wraps at 389 − (57 + 20 + 20) = 292 pixels, leaving padding on both
            // sides within the page.
            recordingDescription.Width = mainPanel.Width - (navigationPanelWidth + (2 * rightPadding) + (2 * leftPadding));

            // Individual Rows
            var exportLabel = _EtoFormsUI.CreateEtoLabel("Export Recording", GraphicStandards._BoldFont);
            var exportNote = _EtoFormsUI.CreateEtoLabel("Toggle on to export recording frames.", GraphicStandards._EtoItalicsFont, GraphicStandards._EtoTextColorGrey);
            // The toggle's initial state comes from the recorder's current flag.
            var exportToggle = new CustomToggle(buttonWidth, buttonHeight, buttonCornerRadius, _Recorder._ExportFrames);

            // Disable if recording is off
            if (!_Recorder._IsRecording)
            {
                // Forced off and disabled while recording is off, even if _ExportFrames is still
                // true. Only the displayed state changes here, not the recorder flag.
                exportToggle._ToggleState = false;
                exportToggle.Enabled = false;
            }

            exportToggle.IsToggled += (sender, e) =>
            {
                // Copies the toggle state back to the recorder each time it changes.
                _Recorder._ExportFrames = exportToggle._ToggleState;
            };

            var renderLabel = _EtoFormsUI.CreateEtoLabel("Render Recording", GraphicStandards._BoldFont);
            var renderNote = _EtoFormsUI.CreateEtoLabel("Toggle on to render recording gif.", GraphicStandards._EtoItalicsFont, GraphicStandards._EtoTextColorGrey);
            var renderToggle = new CustomToggle(buttonWidth, buttonHeight, buttonCornerRadius, _Recorder._CreateGIF);

			// Disable if recording is off
			if (!_Recorder._IsRecording)
            {
                renderToggle._ToggleState = false;
                renderToggle.Enabled = false;
            }

            renderToggle.IsToggled += (sender, e) =>
            {
                _Recorder._CreateGIF = renderToggle._ToggleState;
            };

            var recordingLabel = _EtoFormsUI.CreateEtoLabel("Enable Recording", GraphicStandards._BoldFont);
            var recordingNote = _EtoFormsUI.CreateEtoLabel("Toggle on to record pedestrian simulation.", GraphicStandards._EtoItalicsFont, GraphicStandards._EtoTextColorGrey);
            var enableToggle = new CustomToggle(buttonWidth, buttonHeight, buttonCornerRadius, _Recorder._IsRecording);

            // The enable toggle drives the other two. Switching on only re-enables them and keeps
            // their current states. Switching off clears both toggles and the recorder's export
            // and GIF flags.
            enableToggle.IsToggled += (sender, e) =>
            {
                _Recorder._IsRecording = enableToggle._ToggleState;

                if (enableToggle._ToggleState)
                {
                    exportToggle.Enabled = true;
					renderToggle.Enabled = true;
				}
				else
                {
                    exportToggle._ToggleState = false;
                    // Invalidate repaints the toggle, so the forced-off state shows immediately.
                    exportToggle.Invalidate();

                    renderToggle._ToggleState = false;
                    renderToggle.Invalidate();

                    exportToggle.Enabled = false;
                    renderToggle.Enabled = false;
                    // Changes from the recorder class
                    _Recorder._ExportFrames = false;
                    _Recorder._CreateGIF = false;
                }
			};

            // Pack labels into table and add controls
            var contentList = new TableLayout
            {
                Padding = new Eto.Drawing.Padding(0, 0),
                Spacing = new Eto.Drawing.Size(0, 15),
                Width = contentLayoutWidth - (2 * rightPadding),
                BackgroundColor = Colors.Transparent,
                Rows =
                {
                    _EtoFormsUI.CreateControlLayout(recordingLabel, recordingNote, enableToggle),
                    _EtoFormsUI.CreateControlLayout(exportLabel, exportNote, exportToggle),
                    _EtoFormsUI.CreateControlLayout(renderLabel, renderNote, renderToggle)
                }
            };

            // Add all to main table
            var contentLayout = new TableLayout
            {
                ID = "RECORDING",
                Padding = new Eto.Drawing.Padding(10, 10),
                Spacing = new Eto.Drawing.Size(0, 50),
                Width = contentLayoutWidth,
                Height = contentLayoutHeight,
                BackgroundColor = Colors.Transparent,
                Rows =
                {
                    new TableRow(_EtoFormsUI.CreateHeaderLayout(recordingHeader, recordingDescription, contentLayoutWidth)),
                    new TableRow(contentList),
                    new TableRow(){ScaleHeight = true}
                },
                Visible = false
            };

            // Every page is placed at the same point, (57 + 10, 3 × 10) = (67, 30), in the shared
            // pixel layout. The pages overlap, and visibility alone decides which one is seen.
            mainContentLayout.Add(contentLayout, new Point(navigationPanelWidth + leftPadding, 3 * topPadding));
            // Registering the page in _Pages lets NavigationControlActions find it by its ID,
            // "RECORDING".
            _Pages.Add(contentLayout);

            return contentLayout;
        }

        /// <summary>
        /// Visualization page: a header and a wrapped description, followed by an empty row.
        /// </summary>
        private TableLayout CreateVisualizationLayout(PixelLayout mainContentLayout, CustomPanel mainPanel, int navigationPanelWidth, int topPadding, int bottomPadding, int rightPadding, int leftPadding)
        {
            // Content Header
            var header = _EtoFormsUI.CreateEtoLabel("Visualization Settings", GraphicStandards._TitleFont);
            var note = _EtoFormsUI.CreateEtoLabel("Customize every aspect of the simulation visualization, including agent colors, sizes, trails, and background appearance. This feature gives you full control over the visual style, helping you tailor outputs for presentations, analysis, or branding. Adjust settings directly in Grasshopper to match your design needs and communicate intent more effectively. No external tools required—just enable recording and export directly from Grasshopper using the controls above.", GraphicStandards._StandardFont);
            note.Width = mainPanel.Width - (navigationPanelWidth + (2 * rightPadding) + (2 * leftPadding));

            // Add all to main table
            var contentLayout = new TableLayout
            {
                ID = "VISUALIZATION",
                Padding = new Eto.Drawing.Padding(10, 10),
                Spacing = new Eto.Drawing.Size(10, 10),
                Width = mainPanel.Width - (navigationPanelWidth + rightPadding + leftPadding),
                Height = mainPanel.Height - ((3 * topPadding) + bottomPadding),
                BackgroundColor = Colors.Transparent,
                Rows =
                {
                    new TableRow(header),
                    new TableRow(note),
                    new TableRow(new TableCell())
                },
                Visible = false
            };

            mainContentLayout.Add(contentLayout, new Point(navigationPanelWidth + leftPadding, 3 * topPadding));
            _Pages.Add(contentLayout);

            return contentLayout;
        }

        /// <summary>
        /// Same structure as the visualization page. Its ID "AI" must equal the string that
        /// ShowAILayout passes.
        /// </summary>
        private TableLayout CreateAILayout(PixelLayout mainContentLayout, CustomPanel mainPanel, int navigationPanelWidth, int topPadding, int bottomPadding, int rightPadding, int leftPadding)
        {
            // Content Header
            var header = _EtoFormsUI.CreateEtoLabel("AI", GraphicStandards._TitleFont);
            var note = _EtoFormsUI.CreateEtoLabel("This is a description.", GraphicStandards._StandardFont);
            note.Width = mainPanel.Width - (navigationPanelWidth + 2 * rightPadding + 2 * leftPadding);

            // Add all to main table
            var contentLayout = new TableLayout
            {
                ID = "AI",
                Padding = new Eto.Drawing.Padding(10, 10),
                Spacing = new Eto.Drawing.Size(10, 10),
                Width = mainPanel.Width - (navigationPanelWidth + rightPadding + leftPadding),
                Height = mainPanel.Height - (3 * topPadding + bottomPadding),
                BackgroundColor = Colors.Transparent,
                Rows =
                {
                    new TableRow(header),
                    new TableRow(note),
                    new TableRow(new TableCell())
                },
                Visible = false
            };

            mainContentLayout.Add(contentLayout, new Point(navigationPanelWidth + leftPadding, 3 * topPadding));
            _Pages.Add(contentLayout);

            return contentLayout;
        }

        /// <summary>
        /// Its ID "HELP" is the target of two navigation methods, so both a top and a bottom
        /// sidebar button show this page.
        /// </summary>
        private TableLayout CreateHelpLayout(PixelLayout mainContentLayout, CustomPanel mainPanel, int navigationPanelWidth, int topPadding, int bottomPadding, int rightPadding, int leftPadding)
        {
            // Content Header
            var header = _EtoFormsUI.CreateEtoLabel("HELP", GraphicStandards._TitleFont);
            var note = _EtoFormsUI.CreateEtoLabel("This is a description.", GraphicStandards._StandardFont);
            note.Width = mainPanel.Width - (navigationPanelWidth + 2 * rightPadding + 2 * leftPadding);

            // Add all to main table
            var contentLayout = new TableLayout
            {
                ID = "HELP",
                Padding = new Eto.Drawing.Padding(10, 10),
                Spacing = new Eto.Drawing.Size(10, 10),
                Width = mainPanel.Width - (navigationPanelWidth + rightPadding + leftPadding),
                Height = mainPanel.Height - ((3 * topPadding) + bottomPadding),
                BackgroundColor = Colors.Transparent,
                Rows =
                {
                    new TableRow(header),
                    new TableRow(note),
                    new TableRow(new TableCell())
                },
                Visible = false
            };

            mainContentLayout.Add(contentLayout, new Point(navigationPanelWidth + leftPadding, 3 * topPadding));
            _Pages.Add(contentLayout);

            return contentLayout;
        }
        #endregion
        #region Action Button Helpers

        /// <summary>
        /// Opens the configured web address with the system's default handler.
        /// </summary>
        private void LaunchHIVEWebsite()
        {
            // Any exception from starting the process is discarded, so a failure to open the
            // address produces no message and does not reach Grasshopper.
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "https://hive-pedestrian-sim.example/",
                    UseShellExecute = true // Required to launch URLs using the default browser
                };
                Process.Start(psi);
            }
            catch { }
        }
        #endregion

        #region Navigation Button Helpers

        /// <summary>
        /// Each method only names a page ID. The strings must match the ID values set in the
        /// Create*Layout methods exactly, or no page is shown.
        /// </summary>
        private void ShowRecordingLayout() => NavigationControlActions("RECORDING");
        private void ShowVisualizationLayout() => NavigationControlActions("VISUALIZATION");
        private void ShowAILayout() => NavigationControlActions("AI");
        private void ShowAnalyticsLayout() => NavigationControlActions("ANALYTICS");
        private void ShowHelpLayout() => NavigationControlActions("HELP");
        private void ShowUtilitiesLayout() => NavigationControlActions("HELP"); // the utilities page is the help layout

        /// <summary>
        /// Shows the page whose ID equals the argument and hides all others. An ID with no matching
        /// page, such as "ANALYTICS", leaves every page hidden.
        /// </summary>
        private void NavigationControlActions(string ID)
        {
            // Set stuff that we need
            foreach (var page in _Pages)
            {
                // String equality here is ordinal and case-sensitive, so "help" would not match
                // "HELP".
                if (page.ID == ID)
                {
                    page.Visible = true;
                }
                else
                {
                    page.Visible = false;
                }
            }

            // Clears the selection on every sidebar button from both groups. The click handler
            // then marks the clicked button selected.
            foreach (var button in _NavigationButtons)
            {
                button._Selected = false;
                // Invalidate repaints the button so the deselected look shows without waiting for
                // another redraw.
                button.Invalidate();
            }
        }
        #endregion
        #endregion
    }
}
