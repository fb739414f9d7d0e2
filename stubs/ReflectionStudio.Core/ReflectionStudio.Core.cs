// Stand-in for the outside ReflectionStudio.Core UI framework (no registry serves it):
// only the members that the GDELIVERY document calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ReflectionStudio.Components.UserControls
{
    /// <summary>A document that the host creates, hands its parameters to and shows.</summary>
    public class DocumentBase : UserControl
    {
        public virtual void SetUp(Dictionary<string, object> dicParamater)
        {
        }
    }
}

namespace ReflectionStudio.Core.Events
{
    public static class Tracer
    {
        /// <summary>Writes the message and the exception to the error output.</summary>
        public static void Error(string message, Exception exception)
        {
            Console.Error.WriteLine("ERROR: " + message + Environment.NewLine + exception);
        }
    }
}

namespace ReflectionStudio.Core.Helpers
{
    /// <summary>Shows the wait cursor until disposed.</summary>
    public class LongOperation : IDisposable
    {
        public LongOperation(FrameworkElement element, string message)
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = null;
        }
    }
}

namespace Labs.Filtering
{
    public class FilteringDataGrid : DataGrid
    {
    }
}
