// Stand-in for the Veldevik editor core (Veldevik.Common): small shared types.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Veldevik.Common
{
    public interface IStringList : IList<string>
    {
        string Text { get; set; }
    }

    public interface ITextUndo
    {
    }

    public interface ITextUndoList : IList<ITextUndo>
    {
    }

    public interface IUpdate
    {
        int UpdateCount { get; }

        int BeginUpdate();

        int EndUpdate();

        int DisableUpdate();

        int EnableUpdate();

        void Update();
    }

    public enum TechnologyEnvironment
    {
        DotNet,
        WinForms,
        WPF,
    }

    public class SortList<T> : List<T>
    {
    }

    public static class StringConsts
    {
    }

    public static class ValueExtensions
    {
    }

    public static class ErrorHandler
    {
    }

    public static class AssemblyUtilities
    {
    }
}

namespace Veldevik.Common.Projects.DotNet
{
    public class TargetFramework
    {
    }
}

namespace Veldevik.Common.DotNet.DefaultAssemblies
{
    public interface IDefaultAssembliesProvider
    {
    }
}
