/*
 * Shows a centred progress window that advances one step per timer tick and closes itself once its
 * step count runs out. Callers set max_count and increment, then call Start for each step. The
 * timer fires once, StepTimer_Tick switches it off, and IncreaseProgressBar adds increment and
 * decrements max_count.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using StaticNames;

namespace fallover
{
    /// <summary>
    /// Interaction logic for WaitingForm.xaml
    /// </summary>
    public partial class WaitingForm : Window
    {
        public int counter;
        public int barProgress;
        /// <summary>
        /// Steps still expected; each tick and each interrupted Start uses up one.
        /// </summary>
        public int max_count;
        
        public float increment;

        DispatcherTimer stepTimer = new DispatcherTimer();
        public WaitingForm()
        {
            InitializeComponent();
            counter = 0;
            barProgress = 0;
            
            stepTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            stepTimer.Tick += StepTimer_Tick;

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        public void IncreaseProgressBar()
        {
            this.WaitingProgressBar.Value += this.increment;
            this.max_count -= 1;
            // For example, with max_count 4 and increment 25, the fourth tick brings the count to
            // zero, so the bar is filled and the window closes.
            if (this.max_count <= 0)
            {
                this.WaitingProgressBar.Value = WaitingProgressBar.Maximum;
                System.Threading.Thread.Sleep(500);
                Console.WriteLine(this.WaitingProgressBar.Maximum);
                this.Cursor = Cursors.Arrow;
                this.Close();
            }
        }
        
        public bool CheckTimer()
        {
            return this.stepTimer.IsEnabled;
        }
        public void Start()
        {
            if (this.stepTimer.IsEnabled)
            {
                // A step that is still pending when Start is called again is dropped but still
                // counted, and the bar is filled to Maximum at the end anyway.
                this.max_count -= 1;
                this.stepTimer.IsEnabled = false;
            }
            // Each Start waits 5000 ms for its step.
            this.stepTimer.Interval = TimeSpan.FromMilliseconds(OthersParameters.WAITING_FOR_CMD_TIMER_TICK);
            this.stepTimer.IsEnabled = true;
        }
        private void StepTimer_Tick(object sender, EventArgs e)
        {
            stepTimer.IsEnabled = false;
            this.IncreaseProgressBar();
        }
    }
}
