using System.Reflection;
using System.Windows;

namespace Atd1Agent.Views
{
    /// <summary>
    /// VersionWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionWindow : Window
    {
        public VersionWindow()
        {
            InitializeComponent();
            try
            {
                ProductName.Text = GetAttribute<AssemblyTitleAttribute>().Title;
                // Displays the file version attribute, not the assembly version.
                Version.Text = "version " + GetAttribute<AssemblyFileVersionAttribute>().Version;
                Copyright.Text = GetAttribute<AssemblyCopyrightAttribute>().Copyright;
                // Any exception, such as a missing attribute yielding null, is swallowed; fields
                // set before it keep their values and the rest keep their XAML defaults.
                Description.Text = GetAttribute<AssemblyDescriptionAttribute>().Description;
            }
            catch
            {
            }
        }

        /// <summary>
        /// アセンブリメタデータ取得
        /// </summary>
        /// <typeparam name="T">アセンブリ属性型</typeparam>
        /// <returns>アセンブリ属性</returns>
        private static T GetAttribute<T>()
        {
            // The cast through object lets the unconstrained T receive the Attribute result; an
            // absent attribute gives null.
            return (T)(object)System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(T));
        }

        /// <summary>
        /// OKボタンクリック
        /// </summary>
        /// <param name="sender">発信元</param>
        /// <param name="e">引数</param>
        private void ClickOk(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
