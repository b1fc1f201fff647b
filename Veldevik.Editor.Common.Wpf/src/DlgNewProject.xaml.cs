/*
 * Collects the settings for a new project: language, project type, name and location. The
 * parameterized constructor keeps the caller's initial data and filters the known project items.
 * On load the language list is filled, which in turn fills the type list, and then the initial
 * data is applied. Choosing a type or a folder recomputes a project name that no existing
 * subdirectory path ends with. ProjectData rebuilds the result from the controls each time it is
 * read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Veldevik.Common.Projects;

namespace Veldevik.Editor.Common.Wpf;

/// <summary>
/// Provides dialog window for creating new project.
/// </summary>
public partial class DlgNewProject : Window
{
    /// <summary>
    /// Project items offered by this dialog; it stays empty with the parameterless constructor and
    /// is replaced by a filtered list in the other one.
    /// </summary>
    private IList<ProjectCreationData> projectItems = new List<ProjectCreationData>();

    private ProjectCreationData projectData;
    private string[] supportedLanguages;

    public DlgNewProject()
    {
        InitializeComponent();
    }

    public DlgNewProject(ProjectCreationData projectData, string[] supportedLanguages, string[] supportedProjectTypes)
        : this()
    {
        this.projectData = projectData;
        this.supportedLanguages = supportedLanguages;
        var items = ProjectTypes.ProjectItems;
        // An item is kept when its ProjectType occurs as a substring of any supported entry, not
        // only when it equals one; e.g. a type "App" would be kept because of "ConsoleApp".
        projectItems = items.Where(x => supportedProjectTypes.Any(b => b.Contains(x.ProjectType))).ToList();
    }

    /// <summary>
    /// Gets selected project creation data.
    /// </summary>
    public ProjectCreationData ProjectData
    {
        get
        {
            // Resets to a default value, so fields not assigned below keep nothing from the
            // initial data or an earlier read.
            projectData = default;
            projectData.Language = ProjectLanguage;
            // The project type is looked up by the displayed description text, while TemplatePath
            // below comes from CurrentProjectData, which goes by the selected index.
            var currentProjectData = projectItems.Where(x => x.Description == cbProjectType.Text).FirstOrDefault();
            projectData.ProjectType = currentProjectData.ProjectType;
            projectData.ProjectName = tbProjectName.Text;
            projectData.ProjectLocation = tbLocation.Text;
            projectData.TemplatePath = CurrentProjectData.TemplatePath;
            return projectData;
        }
    }

    /// <summary>
    /// Returns the project item at the combo box's selected index, or a default value when nothing
    /// is selected or the index is past the last item.
    /// </summary>
    private ProjectCreationData CurrentProjectData
    {
        get
        {
            if (cbProjectType.SelectedIndex < 0)
                return default(ProjectCreationData);

            if (cbProjectType.SelectedIndex >= cbProjectType.Items.Count)
                return default(ProjectCreationData);

            return projectItems[cbProjectType.SelectedIndex];
        }
    }

    private string ProjectLanguage => cbProjectLanguage.Text;

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // The subscription must come before FillProjectLanguages: setting SelectedIndex to 0 there
        // raises SelectionChanged, which fills the project types before LoadFromData selects one
        // by index.
        cbProjectLanguage.SelectionChanged += ProjectLanguage_SelectionChanged;
        FillProjectLanguages();
        LoadFromData();
    }

    private void ProjectLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        FillProjectTypes();
    }

    private void LoadFromData()
    {
        // Only non-empty values from the initial data override the controls; blank fields keep
        // what the earlier fill set.
        if (!string.IsNullOrEmpty(projectData.Language))
            cbProjectLanguage.Text = projectData.Language;

        if (!string.IsNullOrEmpty(projectData.ProjectLocation))
            tbLocation.Text = projectData.ProjectLocation;

        if (!string.IsNullOrEmpty(projectData.ProjectName))
            tbProjectName.Text = projectData.ProjectName;

        if (!string.IsNullOrEmpty(projectData.ProjectType))
        {
            // A type not found in projectItems gives IndexOf -1, which leaves no type selected.
            var currentProjectData = projectItems.Where(x => x.ProjectType == projectData.ProjectType).FirstOrDefault();
            cbProjectType.SelectedIndex = projectItems.IndexOf(currentProjectData);
        }
    }

    private void FillProjectLanguages()
    {
        foreach (var language in supportedLanguages)
        {
            cbProjectLanguage.Items.Add(language);
        }

        cbProjectLanguage.SelectedIndex = 0;
    }

    private void FillProjectTypes()
    {
        // The previous selection is restored by position, not by name, after the list is rebuilt.
        var oldIndex = cbProjectType.SelectedIndex;

        try
        {
            cbProjectType.Items.Clear();
            var isVisualBasic = string.Compare(cbProjectLanguage.SelectedItem.ToString(), "Visual Basic") == 0;

            foreach (ProjectCreationData projectData in projectItems)
            {
                // For Visual Basic the MauiApp item is left out of the list.
                if (isVisualBasic && (string.Compare(projectData.ProjectType, "MauiApp") == 0))
                    continue;

                cbProjectType.Items.Add(projectData.Description);
            }
        }
        finally
        {
            // Clamped to the new count: with old index 5 and five remaining items the selection
            // becomes 4, and an empty list gives -1, meaning no selection. Being in finally, this
            // runs even if filling throws.
            cbProjectType.SelectedIndex = Math.Min(oldIndex, cbProjectType.Items.Count - 1);
        }
    }

    /// <summary>
    /// With useBase true the typed name is discarded and the selected type's base name is numbered.
    /// With false the typed name is kept unless it is taken.
    /// </summary>
    private void UpdateProjectName(bool useBase)
    {
        string newName = tbProjectName.Text;
        FindUniqueName(CurrentProjectData.ProjectName, ref newName, useBase);
        tbProjectName.Text = newName;
    }

    private void FindUniqueName(string baseName, ref string newName, bool useBase)
    {
        int n = 1;
        // Example with base ConsoleApp and folders ConsoleApp1 and ConsoleApp2 in the location:
        // the candidate starts at ConsoleApp1, fails twice and ends as ConsoleApp3. A typed name
        // that is taken is replaced by ConsoleApp2 onward; the typed name itself is never
        // numbered.
        string resName = string.IsNullOrEmpty(newName) || useBase ? baseName + n.ToString() : newName;
        while (!IsNameUnique(tbLocation.Text, resName))
        {
            n++;
            resName = baseName + n.ToString();
        }

        newName = resName;
    }

    private bool IsNameUnique(string path, string name)
    {
        if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
        {
            var dirs = Directory.GetDirectories(path);
            foreach (var dir in dirs)
            {
                // Matches the end of the full directory path, so a folder named MyConsoleApp1 also
                // makes ConsoleApp1 count as taken. A missing or empty location makes every name
                // unique.
                if (dir.EndsWith(name))
                    return false;
            }
        }

        return true;
    }

    private void ProjectLocationButton_Click(object sender, RoutedEventArgs e)
    {
        using (System.Windows.Forms.FolderBrowserDialog openFolderDlg = new System.Windows.Forms.FolderBrowserDialog())
        {
            // Browsing starts at the typed location when it exists, otherwise at the application's
            // base directory.
            openFolderDlg.SelectedPath = !string.IsNullOrEmpty(tbLocation.Text) && Directory.Exists(tbLocation.Text) ?
                tbLocation.Text : AppDomain.CurrentDomain.BaseDirectory;

            System.Windows.Forms.DialogResult result = openFolderDlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(openFolderDlg.SelectedPath))
            {
                tbLocation.Text = openFolderDlg.SelectedPath;
                // The typed name is kept (useBase false) unless a folder in the new location
                // already ends with it.
                UpdateProjectName(false);
            }
        }
    }

    private void ProjectTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateProjectName(true);
    }

    private void CreateButton_Click(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult on a window shown with ShowDialog closes it, and ShowDialog returns
        // true; the caller then reads ProjectData.
        DialogResult = true;
    }
}
