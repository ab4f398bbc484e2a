/*
 * Runs the time clock page. On construction it loads the person's time-and-attendance state from
 * the TimeClock service. It then builds a grid with a label and picker for the project and for
 * each required cost center level that has more than one code, sets button availability from the
 * clock status, and starts a one-second clock. Punch buttons funnel into ProcessPunch, which
 * re-checks the IP allow list, reads picker selections back to IDs through GetCostCenterGridValue,
 * calls ClockOut and/or UpdateTimeClock, and on success reloads with GetPageInfo then SetDisplay.
 * Picker changes at levels 1 to 4 cascade through GetCostCenterCodes and UpdateCostCenterPicker to
 * reload lower levels, all sharing objTimeAndAttendanceInfo and the picker position fields that
 * SetDisplay sets.
 */
using System;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using AlreLio.BusinessLogic;
using AlreLio.Models;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlreLio.Pages
{
    public partial class TimeAndAttendance : ContentPage
    {
        /// <summary>
        /// Holds the loaded state for the signed-in person: clock status, required levels, code
        /// dictionaries and current and default IDs. GetPageInfo sets it, and
        /// UpdateCostCenterPicker replaces a level's code dictionary during a cascade.
        /// GetCostCenterGridValue maps picker text back to IDs through these dictionaries, so the
        /// items of a level's picker and the stored dictionary for that level must stay in step.
        /// </summary>
        private TimeAndAttendanceInfoResponse objTimeAndAttendanceInfo;

        private bool isLoading;
        /// <summary>
        /// Guards TimeCardsButton_OnClicked against a second tap while the navigation push is still
        /// awaited; the setter raises the PropertyChanged event declared below.
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Child index in CostCenterGrid.Children of each level's picker, or -1 when that level has
        /// no picker. SetDisplay first stores the picker's order among the pickers it creates, then
        /// adds the label count, because every label is added to the grid before any picker.
        /// Example: with project and cost center 1 shown, the labels take children 0 and 1, so
        /// ProjectPickerGridPosition goes from 0 to 2 and CostCenter1PickerGridPosition from 1 to
        /// 3.
        /// </summary>
        private int ProjectPickerGridPosition = -1;
        private int CostCenter1PickerGridPosition = -1;
        private int CostCenter2PickerGridPosition = -1;
        private int CostCenter3PickerGridPosition = -1;
        private int CostCenter4PickerGridPosition = -1;
        private int CostCenter5PickerGridPosition = -1;

        /// <summary>
        /// Loads data and builds the UI before the page is shown. GetPageInfo must run before
        /// SetDisplay, since SetDisplay does nothing while objTimeAndAttendanceInfo is null.
        /// </summary>
        public TimeAndAttendance()
        {
            InitializeComponent();

            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, "Back");

            GetPageInfo();
            SetDisplay();

            // The callback keeps running once a second for as long as OnTimerTick returns true;
            // this constructor is the only place the timer is started.
            Device.StartTimer(TimeSpan.FromSeconds(1), OnTimerTick);
        }

        /// <summary>
        /// Runs each time the page becomes visible, including on return from the Timecards page, so
        /// it logs and tracks again; it does not reload any data.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each entry point in this page writes its own log tag, so the log shows which action
            // ran.
            Splat.LogHost.Default.Info("TAAT:A");
            Analytics.TrackEvent(AnalyticsConstants.Pages.TimeAndAttendance);
        }
        
        /// <summary>
        /// This declaration hides the PropertyChanged event that ContentPage inherits, so only
        /// handlers attached through this page's own type are told of IsLoading changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached; with none, the null check makes the
        /// call a no-op.
        /// </summary>
        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Each punch button logs and tracks its own action, then passes ProcessPunch a type: 1
        /// clock in, 2 clock out, 3 break, 4 lunch. These numbers only pick the branch in
        /// ProcessPunch; they are not the values sent to UpdateTimeClock.
        /// </summary>
        private void ClockInButton_OnClicked(object sender, EventArgs e)
        {
            Splat.LogHost.Default.Info("TAAT:CIB");
            Analytics.TrackEvent(AnalyticsConstants.Actions.ClockIn);
            ProcessPunch(1);
        }

        private void ClockOutButton_OnClicked(object sender, EventArgs e)
        {
            Splat.LogHost.Default.Info("TAAT:COB");
            Analytics.TrackEvent(AnalyticsConstants.Actions.ClockOut);
            ProcessPunch(2);
        }

        /// <summary>
        /// Break is type 3. In ProcessPunch it closes the current punch and opens a new one with 3
        /// as the final UpdateTimeClock argument.
        /// </summary>
        private void BreakButton_OnClicked(object sender, EventArgs e)
        {
            Splat.LogHost.Default.Info("TAAT:BB");
            Analytics.TrackEvent(AnalyticsConstants.Actions.Break);
            ProcessPunch(3);
        }

        /// <summary>
        /// Lunch is type 4 here, but ProcessPunch sends 2 as the final UpdateTimeClock argument for
        /// it.
        /// </summary>
        private void LunchButton_OnClicked(object sender, EventArgs e)
        {
            Splat.LogHost.Default.Info("TAAT:LB");
            Analytics.TrackEvent(AnalyticsConstants.Actions.Lunch);
            ProcessPunch(4);
        }

        /// <summary>
        /// IsLoading is set before the await, so a second tap during the push returns at once; it
        /// is cleared only after the push completes.
        /// </summary>
        private async void TimeCardsButton_OnClicked(object sender, EventArgs e)
        {
            if (IsLoading)
                return;

            IsLoading = true;

            Splat.LogHost.Default.Info("TAAT:TCB");
            await Navigation.PushAsync(new Timecards());

            IsLoading = false;
        }

        /// <summary>
        /// A change at cost center 1 reloads the level 2 codes. The handlers for levels 2 to 4
        /// follow the same pattern with their own levels' picker positions.
        /// </summary>
        private void CostCenter1Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The parent sent stays 0 when no level 1 codes are stored. 0 is the same value
            // GetCostCenterGridValue returns for no selection.
            var CostCenter1_ID = 0;
            if (objTimeAndAttendanceInfo != null)
                if (CostCenter1PickerGridPosition > -1 && CostCenterGrid.Children.Count > CostCenter1PickerGridPosition)
                    if (CostCenterGrid.Children[CostCenter1PickerGridPosition] != null)
                    {
                        // Nothing cascades until the cost center 1 picker exists and has items.
                        var costPicker = (Picker)CostCenterGrid.Children[CostCenter1PickerGridPosition];
                        // The picker at this level and its item count are checked before sender is
                        // read. A change fired while the grid is still empty, or before positions
                        // are set, therefore does nothing.
                        if (costPicker != null)
                            if (costPicker.Items.Count > 0)
                            {
                                // Cascading only happens under configuration 1, the only
                                // configuration whose lookup in GetCostCenterCodes filters by a
                                // parent ID.
                                if (objTimeAndAttendanceInfo.CostCenterConfiguration_ID.Equals(1))
                                {
                                    if (objTimeAndAttendanceInfo.CostCenter1Codes != null && objTimeAndAttendanceInfo.CostCenter1Codes.Count > 0)
                                    {
                                        var costCenter1Picker = (Picker)sender;
                                        // Picker items were added in the dictionary's enumeration
                                        // order, so the selected index names the same entry as
                                        // ElementAt. Example: codes {10:"A", 20:"B"} with "B"
                                        // picked at index 1 make 20 the parent for level 2.
                                        CostCenter1_ID = objTimeAndAttendanceInfo.CostCenter1Codes.ElementAt(costCenter1Picker.SelectedIndex).Key;
                                    }

                                    // Loads level 2 under the new parent; UpdateCostCenterPicker
                                    // then carries the change on to levels 3, 4 and 5 when they
                                    // are required.
                                    GetCostCenterCodes(2, CostCenter1_ID);
                                }
                            }
                    }
        }

        private void CostCenter2Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same steps as level 1: a change here reloads level 3 under the code now selected at
            // level 2.
            var CostCenter2_ID = 0;
            if (objTimeAndAttendanceInfo != null)
                if (CostCenter2PickerGridPosition > -1 && CostCenterGrid.Children.Count > CostCenter2PickerGridPosition)
                    if (CostCenterGrid.Children[CostCenter2PickerGridPosition] != null)
                    {
                        var costPicker = (Picker)CostCenterGrid.Children[CostCenter2PickerGridPosition];
                        if (costPicker != null)
                            if (costPicker.Items.Count > 0)
                            {
                                if (objTimeAndAttendanceInfo.CostCenterConfiguration_ID.Equals(1))
                                {
                                    if (objTimeAndAttendanceInfo.CostCenter2Codes != null && objTimeAndAttendanceInfo.CostCenter2Codes.Count > 0)
                                    {
                                        var costCenter2Picker = (Picker)sender;
                                        // CostCenter2Codes may already have been replaced by an
                                        // earlier cascade from level 1; the picker items were
                                        // rebuilt from that same dictionary, so index and entry
                                        // still match.
                                        CostCenter2_ID = objTimeAndAttendanceInfo.CostCenter2Codes.ElementAt(costCenter2Picker.SelectedIndex).Key;
                                    }

                                    GetCostCenterCodes(3, CostCenter2_ID);
                                }
                            }
                    }
        }

        private void CostCenter3Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same steps again: a change at level 3 reloads level 4 under the code now selected
            // here.
            var CostCenter3_ID = 0;
            if (objTimeAndAttendanceInfo != null)
                if (CostCenter3PickerGridPosition > -1 && CostCenterGrid.Children.Count > CostCenter3PickerGridPosition)
                    if (CostCenterGrid.Children[CostCenter3PickerGridPosition] != null)
                    {
                        var costPicker = (Picker)CostCenterGrid.Children[CostCenter3PickerGridPosition];
                        if (costPicker != null)
                            if (costPicker.Items.Count > 0)
                            {
                                if (objTimeAndAttendanceInfo.CostCenterConfiguration_ID.Equals(1))
                                {
                                    if (objTimeAndAttendanceInfo.CostCenter3Codes != null && objTimeAndAttendanceInfo.CostCenter3Codes.Count > 0)
                                    {
                                        var costCenter3Picker = (Picker)sender;
                                        CostCenter3_ID = objTimeAndAttendanceInfo.CostCenter3Codes.ElementAt(costCenter3Picker.SelectedIndex).Key;
                                    }

                                    GetCostCenterCodes(4, CostCenter3_ID);
                                }
                            }
                    }
        }

        private void CostCenter4Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Level 4 is the last handler and reloads level 5. SetDisplay attaches no handler to
            // the level 5 or project pickers, so changing them reloads nothing.
            var CostCenter4_ID = 0;
            if (objTimeAndAttendanceInfo != null)
                if (CostCenter4PickerGridPosition > -1 && CostCenterGrid.Children.Count > CostCenter4PickerGridPosition)
                    if (CostCenterGrid.Children[CostCenter4PickerGridPosition] != null)
                    {
                        var costPicker = (Picker)CostCenterGrid.Children[CostCenter4PickerGridPosition];
                        if (costPicker != null)
                            if (costPicker.Items.Count > 0)
                            {
                                if (objTimeAndAttendanceInfo.CostCenterConfiguration_ID.Equals(1))
                                {
                                    if (objTimeAndAttendanceInfo.CostCenter4Codes != null && objTimeAndAttendanceInfo.CostCenter4Codes.Count > 0)
                                    {
                                        var costCenter4Picker = (Picker)sender;
                                        CostCenter4_ID = objTimeAndAttendanceInfo.CostCenter4Codes.ElementAt(costCenter4Picker.SelectedIndex).Key;
                                    }

                                    GetCostCenterCodes(5, CostCenter4_ID);
                                }
                            }
                    }
        }
        
        /// <summary>
        /// Redraws the clock each second while the page is on the navigation stack. Once it has
        /// been popped, returning false stops Device.StartTimer.
        /// </summary>
        private bool OnTimerTick()
        {
            // 12-hour time with seconds and the AM/PM designator, for example 3:07:09 PM, taken
            // from the device's local clock.
            ClockLabel.Text = DateTime.Now.ToString("h:mm:ss tt");
            return Navigation.NavigationStack.Contains(this);
        }

        /// <summary>
        /// Fetches the person's time-and-attendance state through TimeClock and stores it in
        /// objTimeAndAttendanceInfo. With no MobileUser, the field is left exactly as it was.
        /// </summary>
        private void GetPageInfo()
        {
            if (SessionVariables.MobileUser != null)
            {
                ServiceResponse objResponse = new ServiceResponse();
                TimeClock objTimeClock = new TimeClock();
                // The field is replaced with a new response object before the call. A failed call
                // therefore leaves SetDisplay working on that new instance rather than on the
                // previous state.
                objTimeAndAttendanceInfo = new TimeAndAttendanceInfoResponse();

                // The service call returns its response directly, so the constructor, or
                // ProcessPunch after a punch, waits for it.
                objResponse = objTimeClock.GetTimeAndAttendanceInfo(SessionVariables.MobileUser.CompanyID, SessionVariables.MobileUser.PersonID);
                // Success here means HTTP 200 with a body. The punch calls in ProcessPunch count
                // 204 No Content as success instead.
                if (objResponse.ResponseStatusCode == HttpStatusCode.OK && objResponse.ResponseObject != null)
                {
                    objTimeAndAttendanceInfo = (TimeAndAttendanceInfoResponse)objResponse.ResponseObject;
                }
                else
                {
                    Splat.LogHost.Default.Error($"TAAT:GPI error {objResponse.Error}|{objResponse.ResponseStatusCode} : {objResponse.ErrorDescription}|{objResponse.ResponseDescription}");
                    // DisplayAlert returns a Task that is not awaited. Callers carry straight on
                    // into SetDisplay while the alert is showing.
                    DisplayAlert("Error Loading Page", objResponse.ErrorDescription, "OK");
                }
            }
        }

        /// <summary>
        /// Rebuilds CostCenterGrid and sets button states from objTimeAndAttendanceInfo. A level
        /// gets a label and picker only when it is required and has more than one code; a level
        /// with a single code shows nothing and reads as 0. Levels are handled in the fixed order
        /// project, 1, 2, 3, 4, 5, and each shown level's position field is set along the way.
        /// </summary>
        private void SetDisplay()
        {
            if (objTimeAndAttendanceInfo != null)
            {
                List<Label> CostCenterLabels = new List<Label>();
                List<Picker> CostCenterPickers = new List<Picker>();
                var EditPunch = false;
                // labelCount ends equal to the number of pickers created. It is the offset that
                // turns a picker's order into its child index, since all labels are added first.
                int labelCount = 0;
                // Despite its name, this counts pickers created so far across all levels, not just
                // the project; its value is each new picker's order among them.
                int ProjectGridRowPosition = 0;

                // A clocked-in user sees the codes of the open punch. Any other status means the
                // next punch is being prepared, so pickers preselect the defaults.
                if (objTimeAndAttendanceInfo.TimeClockStatus.Equals((int)Helper.TimeClockStatus.Clocked_In))
                    EditPunch = false;
                else
                    EditPunch = true;

                // Project picker: items follow ProjectCodes enumeration order, which
                // GetCostCenterGridValue and the handlers rely on when mapping between index or
                // text and ID.
                if (objTimeAndAttendanceInfo.RequireProjectEntry_TC)
                {
                    if (objTimeAndAttendanceInfo.ProjectCodes != null)
                    {
                        if (objTimeAndAttendanceInfo.ProjectCodes.Count > 1)
                        {
                            ProjectPickerGridPosition = ProjectGridRowPosition;
                            ProjectGridRowPosition++;
                            labelCount++;

                            var costPicker = new Picker();
                            foreach (KeyValuePair<int, string> item in objTimeAndAttendanceInfo.ProjectCodes)
                            {
                                costPicker.Items.Add(item.Value);
                            }
                            costPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                            // Preselection: when the wanted ID is positive and present, its index
                            // among the dictionary keys is selected; otherwise index 0. Example:
                            // keys [10, 20, 30] with default 20 give SelectedIndex 1, while a
                            // default of 40 or 0 gives SelectedIndex 0.
                            if (EditPunch)
                            {
                                if (objTimeAndAttendanceInfo.DefaultProjectCode_ID > 0)
                                    costPicker.SelectedIndex = objTimeAndAttendanceInfo.ProjectCodes.ContainsKey(objTimeAndAttendanceInfo.DefaultProjectCode_ID) ? objTimeAndAttendanceInfo.ProjectCodes.Keys.ToList().IndexOf(objTimeAndAttendanceInfo.DefaultProjectCode_ID) : 0;
                                else
                                    costPicker.SelectedIndex = 0;
                            }
                            else
                            {
                                // While clocked in, the ID of the open punch is shown instead of
                                // the default, so Break and Lunch later resend these same codes.
                                if (objTimeAndAttendanceInfo.ProjectCode_ID > 0)
                                    costPicker.SelectedIndex = objTimeAndAttendanceInfo.ProjectCodes.ContainsKey(objTimeAndAttendanceInfo.ProjectCode_ID) ? objTimeAndAttendanceInfo.ProjectCodes.Keys.ToList().IndexOf(objTimeAndAttendanceInfo.ProjectCode_ID) : 0;
                                else
                                    costPicker.SelectedIndex = 0;
                            }
                            CostCenterPickers.Add(costPicker);

                            // The project label text is fixed. Cost center labels use the
                            // configured name when it is not blank.
                            var costLabel = new Label { Text = "Project:", FontAttributes = FontAttributes.Bold };
                            CostCenterLabels.Add(costLabel);
                        }
                    }
                }

                // Levels 1 to 5 repeat the project steps with their own codes, current IDs,
                // default IDs and names.
                if (objTimeAndAttendanceInfo.RequireCC1Entry_TC)
                {
                    if (objTimeAndAttendanceInfo.CostCenter1Codes != null)
                    {
                        if (objTimeAndAttendanceInfo.CostCenter1Codes.Count > 1)
                        {
                            CostCenter1PickerGridPosition = ProjectGridRowPosition;
                            ProjectGridRowPosition++;
                            labelCount++;

                            var costPicker = new Picker();
                            foreach (KeyValuePair<int, string> item in objTimeAndAttendanceInfo.CostCenter1Codes)
                            {
                                costPicker.Items.Add(item.Value);
                            }
                            costPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                            if (EditPunch)
                            {
                                if (objTimeAndAttendanceInfo.DefaultCostCenter1_ID > 0)
                                    costPicker.SelectedIndex = objTimeAndAttendanceInfo.CostCenter1Codes.ContainsKey(objTimeAndAttendanceInfo.DefaultCostCenter1_ID) ? objTimeAndAttendanceInfo.CostCenter1Codes.Keys.ToList().IndexOf(objTimeAndAttendanceInfo.DefaultCostCenter1_ID) : 0;
                                else
                                    costPicker.SelectedIndex = 0;
                            }
                            else
                            {
                                if (objTimeAndAttendanceInfo.CostCenter1_ID > 0)
                                    costPicker.SelectedIndex = objTimeAndAttendanceInfo.CostCenter1Codes.ContainsKey(objTimeAndAttendanceInfo.CostCenter1_ID) ? objTimeAndAttendanceInfo.CostCenter1Codes.Keys.ToList().IndexOf(objTimeAndAttendanceInfo.CostCenter1_ID) : 0;
                                else
                                    costPicker.SelectedIndex = 0;
                            }
                            // The handler is attached only after SelectedIndex is preset, so the
                            // initial selection does not trigger a cost center reload.
                            costPicker.SelectedIndexChanged += CostCenter1Picker_SelectedIndexChanged;
                            CostCenterPickers.Add(costPicker);

                            // A blank name falls back to a numbered label such as "Cost Center
                            // 1:"; otherwise the configured name gets a colon appended.
                            var costLabel = new Label { Text = string.IsNullOrWhiteSpace(objTimeAndAttendanceInfo.CostCenter1_Name) ? "Cost Center 1:" : objTimeAndAttendanceInfo.CostCenter1_Name + ":", FontAttributes = FontAttributes.Bold };
                            CostCenterLabels.Add(costLabel);
                        }
                    }
                }

                // Level 2's position field holds its order among the pickers created so far, so it
                // is 0 when neither the project nor level 1 is shown.
                if (objTimeAndAttendanceInfo.RequireCC2Entry_TC)
                {
                    if (objTimeAndAttendanceInfo.CostCenter2Codes != null)
                    {
                        if (objTimeAndAttendanceInfo.CostCenter2Codes.Count > 1)
                        {
                            CostCenter2PickerGridPosition = ProjectGridRowPosition;
                            ProjectGridRowPosition++;
                            labelCount++;

                            var costPicker = new Picker();
                            foreach (KeyValuePair<int, string> item in objTimeAndAttendanceInfo.CostCenter2Codes)
                            {
                                costPicker.Items.Add(item.Value);
                            }
                            costPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                            if (EditPunch)
                            {
                                if (objTimeAndAttendanceInfo.DefaultCostCenter2_ID > 0)
                                    costPicker.SelectedIndex = objTimeAndAttendanceInfo.CostCenter2Codes.ContainsKey(objTimeAndAttendanceInfo.DefaultCostCenter2_ID) ? objTimeAndAttendanceInfo.CostCenter2Codes.Keys.ToList().IndexOf(objTimeAndAttendanceInfo.DefaultCostCenter2_ID) : 0;
                                else
                                    costPicker.SelectedIndex = 0;
                            }
                            else
                            {
                                if (objTimeAndAttendanceInfo.CostCenter2_ID > 0)
                                    costPicker.SelectedIndex = objTimeAndAttendanceInfo.CostCenter2Codes.ContainsKey(objTimeAndAttendanceInfo.CostCenter2_ID) ? objTimeAndAttendanceInfo.CostCenter2Codes.Keys.ToList().IndexOf(objTimeAndAttendanceInfo.CostCenter2_ID) : 0;
                                else
                                    costPicker.SelectedIndex = 0;
                            }
                            costPicker.SelectedIndexChanged += CostCenter2Picker_SelectedIndexChanged;
                            CostCenterPickers.Add(costPicker);

                            var costLabel = new Label { Text = string.IsNullOrWhiteSpace(objTimeAndAttendanceInfo.CostCenter2_Name) ? "Cost Center 2:" : objTimeAndAttendanceInfo.CostCenter2_Name + ":", FontAttributes = FontAttributes.Bold };
                            CostCenterLabels.Add(costLabel);
                        }
                    }
                }

                // Level 3 follows the same steps, attaching the handler that reloads level 4.
                if (objTimeAndAttendanceInfo.RequireCC3Entry_TC)
                {
                    if (objTimeAndAttendanceInfo.CostCenter3Codes != null)
                    {
                        if (objTimeAndAttendanceInfo.CostCenter3Codes.Count > 1)
                        {
                            CostCenter3PickerGridPosition = ProjectGridRowPosition;
                            ProjectGridRowPosition++;
                            labelCount++;

                            var costPicker = new Picker();
                            foreach (KeyValuePair<int, string> item in objTimeAndAttendanceInfo.CostCenter3Codes)
                            {
                                costPicker.Items.Add(item.Value);
                            }
                            costPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                            if (EditPunch)
                            {
                                if (objTimeAndAttendanceInfo.DefaultCostCenter3_ID > 0)
                                    costPicker.SelectedIndex = objTimeAndAttendanceInfo.CostCenter3Codes.ContainsKey(objTimeAndAttendanceInfo.DefaultCostCenter3_ID) ? objTimeAndAttendanceInfo.CostCenter3Codes.Keys.ToList().IndexOf(objTimeAndAttendanceInfo.DefaultCostCenter3_ID) : 0;
                                else
                                    costPicker.SelectedIndex = 0;
                            }
                            else
                            {
                                if (objTimeAndAttendanceInfo.CostCenter3_ID > 0)
                                    costPicker.SelectedIndex = objTimeAndAttendanceInfo.CostCenter3Codes.ContainsKey(objTimeAndAttendanceInfo.CostCenter3_ID) ? objTimeAndAttendanceInfo.CostCenter3Codes.Keys.ToList().IndexOf(objTimeAndAttendanceInfo.CostCenter3_ID) : 0;
                                else
                                    costPicker.SelectedIndex = 0;
                            }
                            costPicker.SelectedIndexChanged += CostCenter3Picker_SelectedIndexChanged;
                            CostCenterPickers.Add(costPicker);

                            var costLabel = new Label { Text = string.IsNullOrWhiteSpace(objTimeAndAttendanceInfo.CostCenter3_Name) ? "Cost Center 3:" : objTimeAndAttendanceInfo.CostCenter3_Name + ":", FontAttributes = FontAttributes.Bold };
                            CostCenterLabels.Add(costLabel);
                        }
                    }
                }

                // Level 4 follows the same steps, attaching the handler that reloads level 5.
                if (objTimeAndAttendanceInfo.RequireCC4Entry_TC)
                {
                    if (objTimeAndAttendanceInfo.CostCenter4Codes != null)
                    {
                        if (objTimeAndAttendanceInfo.CostCenter4Codes.Count > 1)
                        {
                            CostCenter4PickerGridPosition = ProjectGridRowPosition;
                            ProjectGridRowPosition++;
                            labelCount++;

                            var costPicker = new Picker();
                            foreach (KeyValuePair<int, string> item in objTimeAndAttendanceInfo.CostCenter4Codes)
                            {
                                costPicker.Items.Add(item.Value);
                            }
                            costPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                            if (EditPunch)
                            {
                                if (objTimeAndAttendanceInfo.DefaultCostCenter4_ID > 0)
                                    costPicker.SelectedIndex = objTimeAndAttendanceInfo.CostCenter4Codes.ContainsKey(objTimeAndAttendanceInfo.DefaultCostCenter4_ID) ? objTimeAndAttendanceInfo.CostCenter4Codes.Keys.ToList().IndexOf(objTimeAndAttendanceInfo.DefaultCostCenter4_ID) : 0;
                                else
                                    costPicker.SelectedIndex = 0;
                            }
                            else
                            {
                                if (objTimeAndAttendanceInfo.CostCenter4_ID > 0)
                                    costPicker.SelectedIndex = objTimeAndAttendanceInfo.CostCenter4Codes.ContainsKey(objTimeAndAttendanceInfo.CostCenter4_ID) ? objTimeAndAttendanceInfo.CostCenter4Codes.Keys.ToList().IndexOf(objTimeAndAttendanceInfo.CostCenter4_ID) : 0;
                                else
                                    costPicker.SelectedIndex = 0;
                            }
                            costPicker.SelectedIndexChanged += CostCenter4Picker_SelectedIndexChanged;
                            CostCenterPickers.Add(costPicker);

                            var costLabel = new Label { Text = string.IsNullOrWhiteSpace(objTimeAndAttendanceInfo.CostCenter4_Name) ? "Cost Center 4:" : objTimeAndAttendanceInfo.CostCenter4_Name + ":", FontAttributes = FontAttributes.Bold };
                            CostCenterLabels.Add(costLabel);
                        }
                    }
                }

                // Level 5 is built like the others but gets no SelectedIndexChanged handler, so a
                // change here reloads no other level.
                if (objTimeAndAttendanceInfo.RequireCC5Entry_TC)
                {
                    if (objTimeAndAttendanceInfo.CostCenter5Codes != null)
                    {
                        if (objTimeAndAttendanceInfo.CostCenter5Codes.Count > 1)
                        {
                            CostCenter5PickerGridPosition = ProjectGridRowPosition;
                            ProjectGridRowPosition++;
                            labelCount++;

                            var costPicker = new Picker();
                            foreach (KeyValuePair<int, string> item in objTimeAndAttendanceInfo.CostCenter5Codes)
                            {
                                costPicker.Items.Add(item.Value);
                            }
                            costPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                            if (EditPunch)
                            {
                                if (objTimeAndAttendanceInfo.DefaultCostCenter5_ID > 0)
                                    costPicker.SelectedIndex = objTimeAndAttendanceInfo.CostCenter5Codes.ContainsKey(objTimeAndAttendanceInfo.DefaultCostCenter5_ID) ? objTimeAndAttendanceInfo.CostCenter5Codes.Keys.ToList().IndexOf(objTimeAndAttendanceInfo.DefaultCostCenter5_ID) : 0;
                                else
                                    costPicker.SelectedIndex = 0;
                            }
                            else
                            {
                                if (objTimeAndAttendanceInfo.CostCenter5_ID > 0)
                                    costPicker.SelectedIndex = objTimeAndAttendanceInfo.CostCenter5Codes.ContainsKey(objTimeAndAttendanceInfo.CostCenter5_ID) ? objTimeAndAttendanceInfo.CostCenter5Codes.Keys.ToList().IndexOf(objTimeAndAttendanceInfo.CostCenter5_ID) : 0;
                                else
                                    costPicker.SelectedIndex = 0;
                            }
                            CostCenterPickers.Add(costPicker);

                            var costLabel = new Label { Text = string.IsNullOrWhiteSpace(objTimeAndAttendanceInfo.CostCenter5_Name) ? "Cost Center 5:" : objTimeAndAttendanceInfo.CostCenter5_Name + ":", FontAttributes = FontAttributes.Bold };
                            CostCenterLabels.Add(costLabel);
                        }
                    }
                }

                #region Set UI Based On Cost Center Label Count

                int LabelColumnPosition = 0;
                int ColumnSpan = 0;
                int LabelGridRowPosition = 0;
                int ColumnSpanValue = 0;

                // Sets LabelColumnPosition, the number of items per grid row, and ColumnSpanValue,
                // the columns each item spans. With 1 or 2 items there is one per row spanning 2
                // columns; with 3, one per row spanning 1; with 4 to 6, two per row spanning 1.
                // Six is the most that can be built (project plus five levels). With none, both
                // stay 0 and the loops below add nothing.
                switch (CostCenterLabels.Count)
                {
                    case 1:
                        {
                            LabelColumnPosition = 1;
                            ColumnSpanValue = 2;
                            break;
                        }
                    case 2:
                        {
                            LabelColumnPosition = 1;
                            ColumnSpanValue = 2;
                            break;
                        }
                    case 3:
                        {
                            LabelColumnPosition = 1;
                            ColumnSpanValue = 1;
                            break;
                        }
                    case 4:
                        {
                            LabelColumnPosition = 2;
                            ColumnSpanValue = 1;
                            break;
                        }
                    case 5:
                        {
                            LabelColumnPosition = 2;
                            ColumnSpanValue = 1;
                            break;
                        }
                    case 6:
                        {
                            LabelColumnPosition = 2;
                            ColumnSpanValue = 1;
                            break;
                        }
                }

                // All old children are removed first, so the position fields count from an empty
                // grid: labels go in first, then pickers.
                CostCenterGrid.Children.Clear();

                if (CostCenterLabels.Count > 0)
                {
                    // Labels take the even rows. After an item is placed at column ColumnSpan, the
                    // row wraps when ColumnSpan + 1 reaches LabelColumnPosition. It then returns
                    // to column 0 and skips two rows, leaving the odd row between for pickers.
                    // Example with 4 labels: (col 0,row 0), (1,0), (0,2), (1,2).
                    foreach (Label l in CostCenterLabels)
                    {
                        CostCenterGrid.Children.Add(l, ColumnSpan, LabelGridRowPosition);
                        Grid.SetColumnSpan(l, ColumnSpanValue);

                        if (((ColumnSpan + 1) >= LabelColumnPosition))
                        {
                            ColumnSpan = 0;
                            LabelGridRowPosition = LabelGridRowPosition + 2;
                        }
                        else
                            ColumnSpan = ColumnSpan + 1;
                    }
                }
                // Pickers repeat the same walk starting at row 1, so each lands directly under its
                // label; with 4 pickers: (0,1), (1,1), (0,3), (1,3).
                ColumnSpan = 0;
                LabelGridRowPosition = 1;
                if (CostCenterPickers.Count > 0)
                {
                    foreach (Picker c in CostCenterPickers)
                    {
                        CostCenterGrid.Children.Add(c, ColumnSpan, LabelGridRowPosition);
                        Grid.SetColumnSpan(c, ColumnSpanValue);

                        if (((ColumnSpan + 1) >= LabelColumnPosition))
                        {
                            ColumnSpan = 0;
                            LabelGridRowPosition = LabelGridRowPosition + 2;
                        }
                        else
                            ColumnSpan = ColumnSpan + 1;
                    }
                }

                // Adds the label count to each shown picker's order to get its child index, since
                // all labels precede all pickers in CostCenterGrid.Children. Levels still at -1
                // keep that value.
                if (ProjectPickerGridPosition > -1)
                {
                    ProjectPickerGridPosition = ProjectPickerGridPosition + labelCount;
                }
                if (CostCenter1PickerGridPosition > -1)
                {
                    CostCenter1PickerGridPosition = CostCenter1PickerGridPosition + labelCount;
                }
                if (CostCenter2PickerGridPosition > -1)
                {
                    CostCenter2PickerGridPosition = CostCenter2PickerGridPosition + labelCount;
                }
                if (CostCenter3PickerGridPosition > -1)
                {
                    CostCenter3PickerGridPosition = CostCenter3PickerGridPosition + labelCount;
                }
                if (CostCenter4PickerGridPosition > -1)
                {
                    CostCenter4PickerGridPosition = CostCenter4PickerGridPosition + labelCount;
                }
                if (CostCenter5PickerGridPosition > -1)
                {
                    CostCenter5PickerGridPosition = CostCenter5PickerGridPosition + labelCount;
                }
                #endregion

                #region Set Status

                // LastPunch is shown as MM/dd/yyyy with a 24-hour H:mm time; when there is no last
                // punch, the label is hidden.
                if (objTimeAndAttendanceInfo.LastPunch != null)
                {
                    LastPunchLabel.Text = objTimeAndAttendanceInfo.LastPunch.Value.ToString("MM/dd/yyyy H:mm");
                    LastPunchLabel.IsVisible = true;
                }
                else
                    LastPunchLabel.IsVisible = false;


                // Break and Lunch start enabled. The status switch may disable them, and the entry
                // flags below can only disable them further. A status outside the four cases
                // leaves Clock In, Clock Out and the grid as they were.
                BreakButton.IsEnabled = true;
                LunchButton.IsEnabled = true;

                switch ((Helper.TimeClockStatus)objTimeAndAttendanceInfo.TimeClockStatus)
                {
                    // Clocked in: only Clock Out, Break and Lunch are available, and the pickers
                    // are locked while they show the open punch's codes.
                    case Helper.TimeClockStatus.Clocked_In:
                        ClockInButton.IsEnabled = false;
                        ClockOutButton.IsEnabled = true;
                        BreakButton.IsEnabled = true;
                        LunchButton.IsEnabled = true;
                        PunchStatusLabel.Text = "Current Status: Clocked In";
                        CostCenterGrid.IsEnabled = false;
                        break;
                    // Clocked out: only Clock In is available, and the pickers are unlocked so
                    // codes can be chosen for the next punch.
                    case Helper.TimeClockStatus.Clocked_Out:
                        ClockInButton.IsEnabled = true;
                        ClockOutButton.IsEnabled = false;
                        BreakButton.IsEnabled = false;
                        LunchButton.IsEnabled = false;
                        PunchStatusLabel.Text = "Current Status: Clocked Out";
                        CostCenterGrid.IsEnabled = true;
                        break;
                    // On break or at lunch, Clock In is the only way back. ProcessPunch may first
                    // close the break or lunch before opening the new punch.
                    case Helper.TimeClockStatus.Clocked_In_RestPeriod:
                        ClockInButton.IsEnabled = true;
                        ClockOutButton.IsEnabled = false;
                        BreakButton.IsEnabled = false;
                        LunchButton.IsEnabled = false;
                        PunchStatusLabel.Text = "Current Status: On Break";
                        CostCenterGrid.IsEnabled = true;
                        break;
                    case Helper.TimeClockStatus.Clocked_In_Lunch:
                        ClockInButton.IsEnabled = true;
                        ClockOutButton.IsEnabled = false;
                        BreakButton.IsEnabled = false;
                        LunchButton.IsEnabled = false;
                        PunchStatusLabel.Text = "Current Status: At Lunch";
                        CostCenterGrid.IsEnabled = true;
                        break;
                }

                // These flags are applied after the switch so that a status which enables Break or
                // Lunch cannot override a setting that turns them off.
                if (!objTimeAndAttendanceInfo.BreakEntryEnabled)
                    BreakButton.IsEnabled = false;

                if (!objTimeAndAttendanceInfo.LunchEntryEnabled)
                    LunchButton.IsEnabled = false;

                #endregion

                // The IP restriction applies only when the user is not exempt and the allowed list
                // is non-empty. ProcessPunch repeats the check at punch time; this pass only sets
                // up the view.
                if (!SessionVariables.MobileUser.Ignore_IP_Restriction && objTimeAndAttendanceInfo.IPAddresses != null)
                {
                    if (objTimeAndAttendanceInfo.IPAddresses.Count > 0)
                    {
                        var currentIpAddress = GetPublicIpAddress();
                        // SingleOrDefault yields the matching entry or null, and a null or blank
                        // result means the address is not in the list. A failed GetPublicIpAddress
                        // returns string.Empty, which this check also treats as no match, so the
                        // controls are disabled.
                        if (string.IsNullOrWhiteSpace(objTimeAndAttendanceInfo.IPAddresses.SingleOrDefault(x => x.Equals(currentIpAddress))))
                        {
                            WarningLabel.Text = "Cannot Clock-In/Out from this IP Address";
                            WarningLabel.TextColor = Color.Red;
                            WarningLabel.IsVisible = true;

                            ClockInButton.IsEnabled = false;
                            ClockOutButton.IsEnabled = false;
                            BreakButton.IsEnabled = false;
                            LunchButton.IsEnabled = false;
                            CostCenterGrid.IsEnabled = false;

                            // Besides the grid itself, each child view is disabled individually,
                            // so every label and picker is also switched off.
                            foreach (var view in CostCenterGrid.Children)
                                view.IsEnabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the codes for one level through Lookups and hands the first dictionary in the
        /// response to UpdateCostCenterPicker. That method stores the codes and may call back here
        /// for the next level; this recursion carries one change down to level 5.
        /// </summary>
        private void GetCostCenterCodes(int CostCenterLevel, int CostCenterID)
        {
            if (SessionVariables.MobileUser != null && objTimeAndAttendanceInfo != null)
            {
                ServiceResponse objResponse = new ServiceResponse();
                Lookups objLookups = new Lookups();
                DropdownDataResponse objDropdownData = new DropdownDataResponse();

                // Configuration 1 asks for codes under a parent ID. Configuration 2 ignores the
                // parent and asks by level. Any other value fetches every cost center for the
                // company, and then neither CostCenterLevel nor CostCenterID is sent.
                switch (objTimeAndAttendanceInfo.CostCenterConfiguration_ID)
                {
                    case 1:
                        {
                            objResponse = objLookups.GetCostCenterByLevelAndParentAssigned(SessionVariables.MobileUser.CompanyID, CostCenterLevel, SessionVariables.MobileUser.PersonID, CostCenterID);
                            break;
                        }
                    case 2:
                        {
                            objResponse = objLookups.GetCostCenterByLevelAssigned(SessionVariables.MobileUser.CompanyID, CostCenterLevel, SessionVariables.MobileUser.PersonID);
                            break;
                        }
                    default:
                        {
                            objResponse = objLookups.GetAllCostCentersByCompany(SessionVariables.MobileUser.CompanyID);
                            break;
                        }
                }

                // Only the first entry of DropDownDetail is used. A missing or empty detail leaves
                // the picker unchanged and ends the cascade without an alert.
                if (objResponse.ResponseStatusCode.Equals(HttpStatusCode.OK) && objResponse.ResponseObject != null)
                {
                    objDropdownData = (DropdownDataResponse)objResponse.ResponseObject;
                    if (objDropdownData != null)
                        if (objDropdownData.DropDownDetail != null)
                            if (objDropdownData.DropDownDetail.Count > 0)
                                UpdateCostCenterPicker(CostCenterLevel, objDropdownData.DropDownDetail.Values.ElementAt(0));
                }
                else
                {
                    Splat.LogHost.Default.Error($"TAAT:GCCC error {objResponse.Error}|{objResponse.ResponseStatusCode} : {objResponse.ErrorDescription}|{objResponse.ResponseDescription}");
                    // A failure shows an alert and ends the cascade at this level; lower levels
                    // keep their previous codes.
                    DisplayAlert("Error Loading Data", objResponse.ErrorDescription, "OK");
                }
            }
        }

        /// <summary>
        /// Replaces one level's picker items with a fetched dictionary, stores it as that level's
        /// codes, then asks for the next required level. CostCenterLevel must be 1 to 5; any other
        /// value falls outside the five-element array and throws.
        /// </summary>
        private void UpdateCostCenterPicker(int CostCenterLevel, Dictionary<int, string> CostCenterDictionary)
        {
            // The picker for a level is at the child index SetDisplay computed for it; -1 when the
            // level has no picker.
            int CostCenterPickerGridPosition = new[] { CostCenter1PickerGridPosition, CostCenter2PickerGridPosition, CostCenter3PickerGridPosition, CostCenter4PickerGridPosition, CostCenter5PickerGridPosition }[CostCenterLevel - 1];
            
            // A null or empty dictionary changes nothing: the picker, the stored codes and the
            // lower levels all stay as they were.
            if (CostCenterDictionary != null && CostCenterDictionary.Count > 0)
            {
                if (CostCenterPickerGridPosition > -1 && (CostCenterGrid.Children.Count > CostCenterPickerGridPosition))
                    if (CostCenterGrid.Children[CostCenterPickerGridPosition] != null)
                    {
                        var costPicker = (Picker)CostCenterGrid.Children[CostCenterPickerGridPosition];
                        // Items are rebuilt in dictionary enumeration order and index 0 is
                        // selected, so the first fetched code becomes the new selection.
                        costPicker.Items.Clear();

                        foreach (KeyValuePair<int, string> item in CostCenterDictionary)
                        {
                            costPicker.Items.Add(item.Value);
                        }
                        costPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                        costPicker.SelectedIndex = 0;
                    }

                if (objTimeAndAttendanceInfo != null)
                {
                    // After a level's codes are stored, the next required level is reloaded under
                    // the code now selected at this level, so one change ripples down as far as
                    // level 5.
                    switch (CostCenterLevel)
                    {
                        case 1:
                            // The codes are stored before GetCostCenterGridValue reads this level,
                            // because it maps the picker's text back to an ID through the stored
                            // dictionary. With the old dictionary, the new text might not be found
                            // and 0 would be sent as the parent.
                            objTimeAndAttendanceInfo.CostCenter1Codes = CostCenterDictionary;
                            // When this level has no picker, GetCostCenterGridValue returns 0, so
                            // the next level is loaded under parent 0.
                            if (objTimeAndAttendanceInfo.RequireCC2Entry_TC)
                                GetCostCenterCodes(2, GetCostCenterGridValue(1));
                            break;
                        case 2:
                            objTimeAndAttendanceInfo.CostCenter2Codes = CostCenterDictionary;
                            if (objTimeAndAttendanceInfo.RequireCC3Entry_TC)
                                GetCostCenterCodes(3, GetCostCenterGridValue(2));
                            break;
                        case 3:
                            objTimeAndAttendanceInfo.CostCenter3Codes = CostCenterDictionary;
                            if (objTimeAndAttendanceInfo.RequireCC4Entry_TC)
                                GetCostCenterCodes(4, GetCostCenterGridValue(3));
                            break;
                        case 4:
                            objTimeAndAttendanceInfo.CostCenter4Codes = CostCenterDictionary;
                            if (objTimeAndAttendanceInfo.RequireCC5Entry_TC)
                                GetCostCenterCodes(5, GetCostCenterGridValue(4));
                            break;
                        case 5:
                            objTimeAndAttendanceInfo.CostCenter5Codes = CostCenterDictionary;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Carries out one punch. The IP check runs first for every type. Clock in then validates
        /// required selections, closes any open break or lunch, and opens a new punch. Clock out
        /// closes the open punch. Break and lunch close it and open a new one of their own kind
        /// carrying the same codes. Each successful path reloads with GetPageInfo then SetDisplay.
        /// </summary>
        private void ProcessPunch(int PunchType)
        {
            TimeClock objTimeClock = new TimeClock();
            ServiceResponse objResponse;

            // 0 stands for no selection, and it is what the service receives for a level without a
            // picker.
            int Project_ID = 0;
            int CostCenter1_ID = 0;
            int CostCenter2_ID = 0;
            int CostCenter3_ID = 0;
            int CostCenter4_ID = 0;
            int CostCenter5_ID = 0;

            // With no loaded info or no user, the tap does nothing at all, not even an alert.
            if (objTimeAndAttendanceInfo != null && SessionVariables.MobileUser != null)
            {
                if (!SessionVariables.MobileUser.Ignore_IP_Restriction && objTimeAndAttendanceInfo.IPAddresses != null)
                {
                    if (objTimeAndAttendanceInfo.IPAddresses.Count > 0)
                    {
                        // The address is fetched again on every punch, so a network change since
                        // the page was built is caught here.
                        var currentIpAddress = GetPublicIpAddress();
                        if (string.IsNullOrWhiteSpace(objTimeAndAttendanceInfo.IPAddresses.SingleOrDefault(x => x.Equals(currentIpAddress))))
                        {
                            WarningLabel.Text = "Cannot Clock-In/Out from this IP Address";
                            WarningLabel.TextColor = Color.Red;
                            WarningLabel.IsVisible = true;
                            
                            ClockInButton.IsEnabled = false;
                            ClockOutButton.IsEnabled = false;
                            BreakButton.IsEnabled = false;
                            LunchButton.IsEnabled = false;
                            CostCenterGrid.IsEnabled = false;

                            foreach (var view in CostCenterGrid.Children)
                                view.IsEnabled = false;

                            DisplayAlert("Alert", "Cannot Clock-In/Out from this IP Address.", "OK");
                            // Returns before any service call, so no punch is recorded.
                            return;
                        }
                    }
                }

                switch (PunchType)
                {
                    case 1: //Clock In
                        // Picker values are read and the required selections checked before any
                        // open break or lunch is closed, so a refusal leaves it open. A level
                        // without a picker yields 0.
                        Project_ID = GetCostCenterGridValue(0);
                        CostCenter1_ID = GetCostCenterGridValue(1);
                        CostCenter2_ID = GetCostCenterGridValue(2);
                        CostCenter3_ID = GetCostCenterGridValue(3);
                        CostCenter4_ID = GetCostCenterGridValue(4);
                        CostCenter5_ID = GetCostCenterGridValue(5);

                        #region Check Required Values

                        // A level is enforced only when it is required, has more than one code and
                        // reads 0. The checks run in the fixed order project, then levels 1 to 5,
                        // and the first failure stops the punch with an alert naming that level.
                        if (objTimeAndAttendanceInfo.ProjectCodes != null)
                        {
                            if (objTimeAndAttendanceInfo.ProjectCodes.Count > 1)
                                if (objTimeAndAttendanceInfo.RequireProjectEntry_TC)
                                    if (Project_ID.Equals(0))
                                    {
                                        string message = $"Unable to Clock In:\nA selection must be made for Project.";
                                        DisplayAlert("Alert", message, "OK");
                                        return;
                                    }
                        }

                        if (objTimeAndAttendanceInfo.CostCenter1Codes != null)
                        {
                            if (objTimeAndAttendanceInfo.CostCenter1Codes.Count > 1)
                                if (objTimeAndAttendanceInfo.RequireCC1Entry_TC)
                                    if (CostCenter1_ID.Equals(0))
                                    {
                                        // The alert uses the configured level name, falling back
                                        // to "Cost Center 1" when that name is blank.
                                        string message = "Unable to Clock In:\nA selection must be made for " + (string.IsNullOrWhiteSpace(objTimeAndAttendanceInfo.CostCenter1_Name) ? "Cost Center 1" : objTimeAndAttendanceInfo.CostCenter1_Name);
                                        DisplayAlert("Alert", message, "OK");
                                        return;
                                    }
                        }

                        if (objTimeAndAttendanceInfo.CostCenter2Codes != null)
                        {
                            if (objTimeAndAttendanceInfo.CostCenter2Codes.Count > 1)
                                if (objTimeAndAttendanceInfo.RequireCC2Entry_TC)
                                    if (CostCenter2_ID.Equals(0))
                                    {
                                        string message = "Unable to Clock In:\nA selection must be made for " + (string.IsNullOrWhiteSpace(objTimeAndAttendanceInfo.CostCenter2_Name) ? "Cost Center 2" : objTimeAndAttendanceInfo.CostCenter2_Name);
                                        DisplayAlert("Alert", message, "OK");
                                        return;
                                    }
                        }

                        if (objTimeAndAttendanceInfo.CostCenter3Codes != null)
                        {
                            if (objTimeAndAttendanceInfo.CostCenter3Codes.Count > 1)
                                if (objTimeAndAttendanceInfo.RequireCC3Entry_TC)
                                    if (CostCenter3_ID.Equals(0))
                                    {
                                        string message = "Unable to Clock In:\nA selection must be made for " + (string.IsNullOrWhiteSpace(objTimeAndAttendanceInfo.CostCenter3_Name) ? "Cost Center 3" : objTimeAndAttendanceInfo.CostCenter3_Name);
                                        DisplayAlert("Alert", message, "OK");
                                        return;
                                    }
                        }

                        if (objTimeAndAttendanceInfo.CostCenter4Codes != null)
                        {
                            if (objTimeAndAttendanceInfo.CostCenter4Codes.Count > 1)
                                if (objTimeAndAttendanceInfo.RequireCC4Entry_TC)
                                    if (CostCenter4_ID.Equals(0))
                                    {
                                        string message = "Unable to Clock In:\nA selection must be made for " + (string.IsNullOrWhiteSpace(objTimeAndAttendanceInfo.CostCenter4_Name) ? "Cost Center 4" : objTimeAndAttendanceInfo.CostCenter4_Name);
                                        DisplayAlert("Alert", message, "OK");
                                        return;
                                    }
                        }

                        if (objTimeAndAttendanceInfo.CostCenter5Codes != null)
                        {
                            if (objTimeAndAttendanceInfo.CostCenter5Codes.Count > 1)
                                if (objTimeAndAttendanceInfo.RequireCC5Entry_TC)
                                    if (CostCenter5_ID.Equals(0))
                                    {
                                        string message = "Unable to Clock In:\nA selection must be made for " + (string.IsNullOrWhiteSpace(objTimeAndAttendanceInfo.CostCenter5_Name) ? "Cost Center 5" : objTimeAndAttendanceInfo.CostCenter5_Name);
                                        DisplayAlert("Alert", message, "OK");
                                        return;
                                    }
                        }

                        #endregion

                        // Before clocking in, an open break or lunch is closed with ClockOut. From
                        // Clocked_Out or any other status, nothing is closed first.
                        switch ((Helper.TimeClockStatus)objTimeAndAttendanceInfo.TimeClockStatus)
                        {
                            case Helper.TimeClockStatus.Clocked_In_RestPeriod:
                                objResponse = new ServiceResponse();
                                objResponse = objTimeClock.ClockOut(SessionVariables.MobileUser.PersonID);

                                // ClockOut counts as successful only on 204 No Content. Otherwise
                                // the clock in is abandoned and the break stays open.
                                if (!objResponse.ResponseStatusCode.Equals(HttpStatusCode.NoContent))
                                {
                                    Splat.LogHost.Default.Error($"TAAT:PPB error {objResponse.Error}|{objResponse.ResponseStatusCode} : {objResponse.ErrorDescription}|{objResponse.ResponseDescription}");
                                    DisplayAlert("Alert", "An error occurred while processing the request.", "OK");
                                    return;
                                }
                                break;
                            case Helper.TimeClockStatus.Clocked_In_Lunch:
                                // The minimum meal length is enforced only when LastPunch is set
                                // and its text parses as a date. Otherwise the lunch is not closed
                                // here, and the clock in goes straight to UpdateTimeClock.
                                if (objTimeAndAttendanceInfo.LastPunch != null)
                                    if (Helper.IsDateTime(objTimeAndAttendanceInfo.LastPunch.ToString()))
                                    {
                                        // Minutes elapsed since the lunch punch; TotalSeconds / 60
                                        // keeps the fraction. Example: lunch at 12:00 and now
                                        // 12:25 give 25.0, and with a 30-minute minimum, 30 > 25,
                                        // so the clock in is refused.
                                        TimeSpan ts = DateTime.Now - objTimeAndAttendanceInfo.LastPunch.Value;
                                        var punchLength = ts.TotalSeconds / 60;
                                        if (objTimeAndAttendanceInfo.MealBreakMinimumLength > punchLength)
                                        {
                                            string message = $"Unable to Clock In:\nMeal Break must be longer than {objTimeAndAttendanceInfo.MealBreakMinimumLength.ToString()} minutes per Shift Policy.";
                                            DisplayAlert("Alert", message, "OK");
                                            return;
                                        }

                                        objResponse = new ServiceResponse();
                                        objResponse = objTimeClock.ClockOut(SessionVariables.MobileUser.PersonID);

                                        if (!objResponse.ResponseStatusCode.Equals(HttpStatusCode.NoContent))
                                        {
                                            Splat.LogHost.Default.Error($"TAAT:PPL error {objResponse.Error}|{objResponse.ResponseStatusCode} : {objResponse.ErrorDescription}|{objResponse.ResponseDescription}");
                                            DisplayAlert("Alert", "An error occurred while processing the request.", "OK");
                                            return;
                                        }
                                    }
                                break;
                        }

                        #region Clock In
                        
                        objResponse = new ServiceResponse();
                        // Opens the new punch at the device's local DateTime.Now, with the
                        // selections read above and 1 as the final argument.
                        objResponse = objTimeClock.UpdateTimeClock(SessionVariables.MobileUser.CompanyID, SessionVariables.MobileUser.PersonID, DateTime.Now, Project_ID, SessionVariables.MobileUser.PersonID, "", CostCenter1_ID, CostCenter2_ID, CostCenter3_ID, CostCenter4_ID, CostCenter5_ID, 1);

                        // Success reloads state from the service and rebuilds the grid and
                        // buttons; failure leaves the page showing its old state.
                        if (objResponse.ResponseStatusCode.Equals(HttpStatusCode.NoContent))
                        {
                            GetPageInfo();
                            SetDisplay();
                        }
                        else
                        {
                            Splat.LogHost.Default.Error($"TAAT:UTC error {objResponse.Error}|{objResponse.ResponseStatusCode} : {objResponse.ErrorDescription}|{objResponse.ResponseDescription}");
                            DisplayAlert("Alert", "An error occurred while processing the request.", "OK");
                        }

                        #endregion
                        break;
                    case 2: //Clock Out
                        objResponse = new ServiceResponse();
                        // Clock out sends no codes; only the person ID goes to ClockOut.
                        objResponse = objTimeClock.ClockOut(SessionVariables.MobileUser.PersonID);

                        if (objResponse.ResponseStatusCode.Equals(HttpStatusCode.NoContent))
                        {
                            GetPageInfo();
                            SetDisplay();
                        }
                        else
                        {
                            Splat.LogHost.Default.Error($"TAAT:CLO error {objResponse.Error}|{objResponse.ResponseStatusCode} : {objResponse.ErrorDescription}|{objResponse.ResponseDescription}");
                            DisplayAlert("Alert", "An error occurred while processing the request.", "OK");
                        }
                        break;
                    case 3: //Break
                        // Break is two calls: ClockOut closes the working punch, then
                        // UpdateTimeClock opens a break punch with 3 as the final argument. The
                        // pickers are read after the close succeeds, and they still hold the
                        // closed punch's codes because SetDisplay showed those while clocked in.
                        objResponse = new ServiceResponse();
                        objResponse = objTimeClock.ClockOut(SessionVariables.MobileUser.PersonID);

                        // If ClockOut fails, only an alert is shown; nothing was recorded, so the
                        // page is not reloaded.
                        if (objResponse.ResponseStatusCode.Equals(HttpStatusCode.NoContent))
                        {
                            Project_ID = GetCostCenterGridValue(0);
                            CostCenter1_ID = GetCostCenterGridValue(1);
                            CostCenter2_ID = GetCostCenterGridValue(2);
                            CostCenter3_ID = GetCostCenterGridValue(3);
                            CostCenter4_ID = GetCostCenterGridValue(4);
                            CostCenter5_ID = GetCostCenterGridValue(5);

                            objResponse = new ServiceResponse();
                            objResponse = objTimeClock.UpdateTimeClock(SessionVariables.MobileUser.CompanyID, SessionVariables.MobileUser.PersonID, DateTime.Now, Project_ID, SessionVariables.MobileUser.PersonID, "", CostCenter1_ID, CostCenter2_ID, CostCenter3_ID, CostCenter4_ID, CostCenter5_ID, 3);

                            if (objResponse.ResponseStatusCode.Equals(HttpStatusCode.NoContent))
                            {
                                GetPageInfo();
                                SetDisplay();
                            }
                            else
                            {
                                Splat.LogHost.Default.Error($"TAAT:UTCB error {objResponse.Error}|{objResponse.ResponseStatusCode} : {objResponse.ErrorDescription}|{objResponse.ResponseDescription}");
                                DisplayAlert("Alert", "An error occurred while processing the request.", "OK");
                                // The clock out went through, so the page is reloaded to show it.
                                GetPageInfo();
                                SetDisplay();
                            }
                        }
                        else
                            DisplayAlert("Alert", "An error occurred while processing the request.", "OK");
                        break;
                    case 4: //Lunch
                        // Lunch mirrors Break but sends 2 as the final UpdateTimeClock argument. A
                        // later Clock In from lunch checks MealBreakMinimumLength against
                        // LastPunch.
                        objResponse = new ServiceResponse();
                        objResponse = objTimeClock.ClockOut(SessionVariables.MobileUser.PersonID);

                        if (objResponse.ResponseStatusCode.Equals(HttpStatusCode.NoContent))
                        {
                            Project_ID = GetCostCenterGridValue(0);
                            CostCenter1_ID = GetCostCenterGridValue(1);
                            CostCenter2_ID = GetCostCenterGridValue(2);
                            CostCenter3_ID = GetCostCenterGridValue(3);
                            CostCenter4_ID = GetCostCenterGridValue(4);
                            CostCenter5_ID = GetCostCenterGridValue(5);

                            objResponse = new ServiceResponse();
                            objResponse = objTimeClock.UpdateTimeClock(SessionVariables.MobileUser.CompanyID, SessionVariables.MobileUser.PersonID, DateTime.Now, Project_ID, SessionVariables.MobileUser.PersonID, "", CostCenter1_ID, CostCenter2_ID, CostCenter3_ID, CostCenter4_ID, CostCenter5_ID, 2);

                            if (objResponse.ResponseStatusCode.Equals(HttpStatusCode.NoContent))
                            {
                                GetPageInfo();
                                SetDisplay();
                            }
                            else
                            {
                                Splat.LogHost.Default.Error($"TAAT:UTCL error {objResponse.Error}|{objResponse.ResponseStatusCode} : {objResponse.ErrorDescription}|{objResponse.ResponseDescription}");
                                DisplayAlert("Alert", "An error occurred while processing the request.", "OK");
                                // The clock out went through, so the page is reloaded to show it.
                                GetPageInfo();
                                SetDisplay();
                            }
                        }
                        else
                            DisplayAlert("Alert", "An error occurred while processing the request.", "OK");
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the ID of one picker's current selection: CostType 0 is the project and 1 to 5
        /// are the cost center levels. It finds the picker by its position field and maps the
        /// selected text back to a key through the stored dictionary. It returns 0 when the level
        /// is not required, has no picker, items or stored codes, or the text is not found, and for
        /// any CostType outside 0 to 5.
        /// </summary>
        public int GetCostCenterGridValue(int CostType)
        {
            // Every case from 0 to 5 overwrites this. The initial 0 matters only for other
            // CostType values, which the second switch also ignores.
            int CostPickerGridPosition = 0;

            switch (CostType)
            {
                case 0:
                    CostPickerGridPosition = ProjectPickerGridPosition;
                    break;
                case 1:
                    CostPickerGridPosition = CostCenter1PickerGridPosition;
                    break;
                case 2:
                    CostPickerGridPosition = CostCenter2PickerGridPosition;
                    break;
                case 3:
                    CostPickerGridPosition = CostCenter3PickerGridPosition;
                    break;
                case 4:
                    CostPickerGridPosition = CostCenter4PickerGridPosition;
                    break;
                case 5:
                    CostPickerGridPosition = CostCenter5PickerGridPosition;
                    break;
            }

            int CostID = 0;
            if (objTimeAndAttendanceInfo != null)
                if (SessionVariables.MobileUser != null)
                {
                    switch (CostType)
                    {
                        case 0:
                            if (objTimeAndAttendanceInfo.RequireProjectEntry_TC && CostPickerGridPosition > -1)
                            {
                                // The position field must already hold the child index computed by
                                // SetDisplay, and the cast expects a Picker at that index.
                                var costPicker = (Picker)CostCenterGrid.Children[CostPickerGridPosition];
                                // The lookup is by display text, so when two codes share a name,
                                // the first key in enumeration order wins. Example: {10:"A",
                                // 20:"B"} with "B" selected returns 20.
                                if (costPicker != null)
                                    if (costPicker.Items.Count > 0)
                                        CostID = objTimeAndAttendanceInfo.ProjectCodes != null ? objTimeAndAttendanceInfo.ProjectCodes.Values.Contains(costPicker.Items[costPicker.SelectedIndex]) ? objTimeAndAttendanceInfo.ProjectCodes.First(x => x.Value.Equals(costPicker.Items[costPicker.SelectedIndex])).Key : 0 : 0;
                            }
                            break;
                        case 1:
                            if (objTimeAndAttendanceInfo.RequireCC1Entry_TC && CostPickerGridPosition > -1)
                            {
                                var costPicker = (Picker)CostCenterGrid.Children[CostPickerGridPosition];
                                if (costPicker != null)
                                    if (costPicker.Items.Count > 0)
                                        CostID = objTimeAndAttendanceInfo.CostCenter1Codes != null ? objTimeAndAttendanceInfo.CostCenter1Codes.Values.Contains(costPicker.Items[costPicker.SelectedIndex]) ? objTimeAndAttendanceInfo.CostCenter1Codes.First(x => x.Value.Equals(costPicker.Items[costPicker.SelectedIndex])).Key : 0 : 0;
                            }
                            break;
                        case 2:
                            if (objTimeAndAttendanceInfo.RequireCC2Entry_TC && CostPickerGridPosition > -1)
                            {
                                var costPicker = (Picker)CostCenterGrid.Children[CostPickerGridPosition];
                                if (costPicker != null)
                                    if (costPicker.Items.Count > 0)
                                        CostID = objTimeAndAttendanceInfo.CostCenter2Codes != null ? objTimeAndAttendanceInfo.CostCenter2Codes.Values.Contains(costPicker.Items[costPicker.SelectedIndex]) ? objTimeAndAttendanceInfo.CostCenter2Codes.First(x => x.Value.Equals(costPicker.Items[costPicker.SelectedIndex])).Key : 0 : 0;
                            }
                            break;
                        case 3:
                            if (objTimeAndAttendanceInfo.RequireCC3Entry_TC && CostPickerGridPosition > -1)
                            {
                                var costPicker = (Picker)CostCenterGrid.Children[CostPickerGridPosition];
                                if (costPicker != null)
                                    if (costPicker.Items.Count > 0)
                                        CostID = objTimeAndAttendanceInfo.CostCenter3Codes != null ? objTimeAndAttendanceInfo.CostCenter3Codes.Values.Contains(costPicker.Items[costPicker.SelectedIndex]) ? objTimeAndAttendanceInfo.CostCenter3Codes.First(x => x.Value.Equals(costPicker.Items[costPicker.SelectedIndex])).Key : 0 : 0;
                            }
                            break;
                        case 4:
                            if (objTimeAndAttendanceInfo.RequireCC4Entry_TC && CostPickerGridPosition > -1)
                            {
                                var costPicker = (Picker)CostCenterGrid.Children[CostPickerGridPosition];
                                if (costPicker != null)
                                    if (costPicker.Items.Count > 0)
                                        CostID = objTimeAndAttendanceInfo.CostCenter4Codes != null ? objTimeAndAttendanceInfo.CostCenter4Codes.Values.Contains(costPicker.Items[costPicker.SelectedIndex]) ? objTimeAndAttendanceInfo.CostCenter4Codes.First(x => x.Value.Equals(costPicker.Items[costPicker.SelectedIndex])).Key : 0 : 0;
                            }
                            break;
                        case 5:
                            if (objTimeAndAttendanceInfo.RequireCC5Entry_TC && CostPickerGridPosition > -1)
                            {
                                var costPicker = (Picker)CostCenterGrid.Children[CostPickerGridPosition];
                                if (costPicker != null)
                                    if (costPicker.Items.Count > 0)
                                        CostID = objTimeAndAttendanceInfo.CostCenter5Codes != null ? objTimeAndAttendanceInfo.CostCenter5Codes.Values.Contains(costPicker.Items[costPicker.SelectedIndex]) ? objTimeAndAttendanceInfo.CostCenter5Codes.First(x => x.Value.Equals(costPicker.Items[costPicker.SelectedIndex])).Key : 0 : 0;
                            }
                            break;
                    }
                }

            // A result of 0 is also what ProcessPunch treats as a missing required selection.
            return CostID;
        }

        /// <summary>
        /// Asks the MobileUser service for the client IP address and returns the response body as
        /// text, or string.Empty for any status other than 200. Callers compare the result to the
        /// allowed list by exact string equality.
        /// </summary>
        private string GetPublicIpAddress()
        {
            ServiceResponse objResponse = new ServiceResponse();
            MobileUser objMobileUser = new MobileUser();

            objResponse = objMobileUser.GetClientIpAddress();

            if (objResponse.ResponseStatusCode.Equals(HttpStatusCode.OK))
            {
                return objResponse.ResponseObject.ToString();
            }
            else
                return string.Empty;
        }
    }
}
