using Veldevik.Common.Projects;

namespace Veldevik.Editor.Common.Wpf
{
    /// <summary>
    /// Represents supported project types for creation.
    /// </summary>
    public static class ProjectTypes
    {
        /// <summary>
        /// Holds supported project types.
        /// </summary>
        public static string[] SupportedProjectTypes = new[]
        {
            "BlankProject",
            "ConsoleApp",
            "ClassLibrary",
            "WindowsFormsApp",
            "WPFApp",
            "MauiApp"
        };

        /// <summary>
        /// Holds supported programming languages.
        /// </summary>
        public static string[] SupportedLanguages = new[]
        {
            "C#",
            "Visual Basic",
            "TypeScript",
            "JavaScript"
        };

        /// <summary>
        /// Holds data about project items.
        /// </summary>
        public static ProjectCreationData[] ProjectItems = new[]
        {
            new ProjectCreationData(
                string.Empty,
                "BlankProject",
                "Project",
                string.Empty,
                "Blank Project",
                "{0}\\Project1"),

            new ProjectCreationData(
                string.Empty,
                "ConsoleApp",
                "ConsoleApp",
                string.Empty,
                "Console App",
                "{0}\\ConsoleApp1"),

            new ProjectCreationData(
                string.Empty,
                "ClassLibrary",
                "ClassLibrary",
                string.Empty,
                "Class Library",
                "{0}\\ClassLibrary1"),

            new ProjectCreationData(
                string.Empty,
                "WindowsFormsApp",
                "WindowsFormsApp",
                string.Empty,
                "Windows Forms App",
                "{0}\\WindowsFormsApp1"),

            new ProjectCreationData(
                string.Empty,
                "WPFApp",
                "WpfApp",
                string.Empty,
                "WPF App",
                "{0}\\WpfApp1"),

            new ProjectCreationData(
                string.Empty,
                "WindowsApp",
                "WindowsApp",
                string.Empty,
                "Windows App",
                "{0}\\WindowsApp1"),

            new ProjectCreationData(
                string.Empty,
                "MauiApp",
                "MauiApp",
                string.Empty,
                "Maui App",
                "{0}\\MauiApp1")
        };
    }
}
