/*
 * Loads the profiles of the given ProfileSelection into the profile combo box, preselects the
 * tag's current mode and profile, and keeps the description, the FFT warning and the OK button in
 * step with the two combo boxes. The caller shows the window as a dialog and then reads
 * SelectedModeIndex and SelectedProfileIndex.
 */
using System.Windows;
using System.Windows.Controls;
using TELID280_3Da_EvalTool.HelperTELID;

namespace TELID280_3Da_EvalTool.HelperUI
{
    /// <summary>
    /// Lets the user choose the measurement mode and profile that Program writes to the tag.
    /// </summary>
    public partial class ProfileSelectionWindow : Window
    {
        /// <summary>
        /// Mode index 2 in the mode combo box; only in this mode is the profile's warning shown.
        /// </summary>
        private const int ModeFft = 2;

        private readonly ProfileParameters[] m_Profiles;

        public ProfileSelectionWindow(ProfileSelection _profileSelection)
        {
            InitializeComponent();

            // GetProfiles returns null when no profile data has been read
            m_Profiles = _profileSelection.GetProfiles() ?? new ProfileParameters[0];
            foreach (ProfileParameters profile in m_Profiles)
            {
                // Names are added in array order, so a combo index is also an index into
                // m_Profiles, which UpdateDescription relies on.
                comboBox_Profile.Items.Add(profile.ProfileName.Trim());
            }

            // the tag's current selection, where it is in range
            if (_profileSelection.SelectedMode < comboBox_Mode.Items.Count)
            {
                comboBox_Mode.SelectedIndex = _profileSelection.SelectedMode;
            }
            if (_profileSelection.SelectedProfileIndex < m_Profiles.Length)
            {
                comboBox_Profile.SelectedIndex = _profileSelection.SelectedProfileIndex;
            }
            // Run once here so the texts and the OK button match the starting selection, including
            // when nothing could be preselected.
            UpdateDescription();
        }

        /// <summary>
        /// Index of the chosen mode: 0 Individual, 1 Transient, 2 FFT, 3 Rot. speed
        /// </summary>
        public int SelectedModeIndex
        {
            get { return comboBox_Mode.SelectedIndex; }
        }

        public int SelectedProfileIndex
        {
            get { return comboBox_Profile.SelectedIndex; }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateDescription();
        }

        private void UpdateDescription()
        {
            textBlock_Description.Text = "";
            textBlock_Warning.Text = "";
            // SelectedIndex is -1 while nothing is chosen; this guard keeps m_Profiles from being
            // indexed with -1.
            if (SelectedProfileIndex >= 0)
            {
                ProfileParameters profile = m_Profiles[SelectedProfileIndex];
                textBlock_Description.Text = profile.GetDescription();
                if (SelectedModeIndex == ModeFft)
                {
                    textBlock_Warning.Text = profile.GetWarningDescription();
                }
            }
            // OK is enabled only when both combo boxes have a selection, so after OK both
            // properties are at least 0.
            button_Ok.IsEnabled = (SelectedModeIndex >= 0) && (SelectedProfileIndex >= 0);
        }

        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
            // return this value.
            DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
