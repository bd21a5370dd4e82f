/*
 * Shows an orange square that slides back and forth across canvas1, and can export that motion as
 * a 10-second AVI. One AnimationClock, created in a stopped state, is shared by both uses: Play
 * and Stop run it live, while export seeks it frame by frame. Each exported frame is captured
 * through CUtil.SaveCanvas to a temporary PNG, then appended to an AviFile video stream. The
 * button states keep live playback and export from running at the same time.
 */
using System;
using System.Linq;
using AviFile;
using Microsoft.Win32;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace DemoAviCreator
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Drives rect1's Canvas.Left; live playback and AVI export both control it only through
        /// its Controller.
        /// </summary>
        private AnimationClock _clock;
        private Rectangle rect1;

        public MainWindow()
        {
            InitializeComponent();
            InitializeWindow();
        }

        private void InitializeWindow() 
        {
            btnStop.IsEnabled = false;

            // Rectangle
            rect1 = new Rectangle();
            rect1.Width = 100;
            rect1.Height = 100;
            rect1.Margin = new Thickness(0, 50, 0, 0);
            Canvas.SetLeft(rect1, 20d);
            rect1.Fill = Brushes.Orange;
            canvas1.Children.Add(rect1);

            // Moves from 20 to 370 over 2 s and then reverses, so one full cycle takes 4 s and the
            // 10 s export covers 2.5 cycles.
            var animation = new DoubleAnimation(20d, 370d, new Duration(TimeSpan.FromSeconds(2d)));
            animation.AutoReverse = true;
            animation.RepeatBehavior = RepeatBehavior.Forever;
            _clock = animation.CreateClock();
            rect1.ApplyAnimationClock(Canvas.LeftProperty, _clock);
            // Stopped at once so the square stays still until Play is pressed.
            _clock.Controller.Stop();
        }

        // create sample-avi file
        private void btnCreate_Click(object sender, RoutedEventArgs e) {
            string filePath = GetSaveFilePath();
            // An empty path means the dialog was cancelled, so nothing is exported.
            if (0 < filePath.Length) {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                btnPlay.IsEnabled = false;
                btnCreate.IsEnabled = false;
                CreateAndSaveAvi(filePath);
                btnPlay.IsEnabled = true;
                btnCreate.IsEnabled = true;
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                MessageBox.Show("OK", "Demo", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }

        // execute
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            _clock.Controller.Begin();
            btnPlay.IsEnabled = false;
            btnStop.IsEnabled = true;
            btnCreate.IsEnabled = false;
        }

        // stop
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            _clock.Controller.Stop();
            btnPlay.IsEnabled = true;
            btnStop.IsEnabled = false;
            btnCreate.IsEnabled = true;
        }

        private string GetSaveFilePath() {
            var fileName = string.Empty;
            var dialog = new SaveFileDialog {
                Filter = "aviファイル|*.avi;*.avi",
                InitialDirectory = System.IO.Path.GetDirectoryName(System.Environment.GetCommandLineArgs()[0]),
                FileName = string.Empty
            };
            if (dialog.ShowDialog() == true) {
                fileName = dialog.FileName;
            }
            return fileName;
        }

        private void CreateAndSaveAvi(string filepath)
        {
            const int dpi = 96;
        
            var fps = 24;
            var seconds = 10;
            var totalFrames = fps * seconds; // 240
            // Frame t is taken at t/fps seconds; for example, frame 48 falls at 2.0 s, where the
            // square reaches 370 at the end of its first sweep.
            var frameTimes = Enumerable.Range(0, totalFrames).Select(t => (double)t / fps);

            string folder = System.IO.Path.GetDirectoryName(System.Environment.GetCommandLineArgs()[0]) + @"\";
            var aviManager = new AviManager(filepath, false);
            VideoStream aviStream = null;
            string tmpStr = folder + @"canvas_frame.png";

            foreach (var frameTime in frameTimes) {
                // Seeking, then forcing layout, makes the captured canvas show the new Left value
                // instead of the previous frame's.
                _clock.Controller.SeekAlignedToLastTick(TimeSpan.FromSeconds(frameTime), TimeSeekOrigin.BeginTime);
                canvas1.UpdateLayout();
                CUtil.SaveCanvas(canvas1, dpi, tmpStr);
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(tmpStr);
                // The first bitmap creates the stream and sets its frame format; every later
                // bitmap is appended to it.
                if (aviStream == null) {
                    aviStream = aviManager.AddVideoStream(true, fps, bmp);
                }
                else {
                    aviStream.AddFrame(bmp);
                }
                // Releases the bitmap's hold on the PNG so the next SaveCanvas call can overwrite
                // the same file.
                bmp.Dispose();
            }
            aviManager.Close();
            _clock.Controller.Stop();
            System.IO.File.Delete(tmpStr);
        }

    }

}
