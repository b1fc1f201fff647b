namespace Veldevik.Scripter.Debugger.UI.Wpf {
    
    
    public partial class Watches {
    }
}
