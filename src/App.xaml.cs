using System.Text;
using System.Windows;
using MidiImportActions;
using Velopack;

namespace DTXEditor
{
    public partial class App : Application
    {
        [STAThread]
        public static void Main()
        {
            // Velopack must run first: it handles its install and update hooks before any window.
            VelopackApp.Build().Run();
            // The MIDI reader asks for code pages 932, 51932 and 50220.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            global::Startup.StartupHelper.Initialize();
            // Number boxes bound with UpdateSourceTrigger=PropertyChanged keep what is typed ("1.", "0").
            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;

            var app = new App();
            app.InitializeComponent();
            app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var window = new MainWindow();
            window.Show();

            // Started with a MIDI file's path: import it straight away.
            if (e.Args.Length > 0 && Path.GetExtension(e.Args[0]).Equals(".mid", StringComparison.OrdinalIgnoreCase))
            {
                new MidiImportCommands(window).ImportMidiFileFromPath(e.Args[0]);
            }
        }
    }
}
