/*
 * Code-behind for a page whose layout comes entirely from its XAML. The constructor only loads
 * that markup. Eighteen Handle_Toggled handlers and two Handle_Clicked handlers are the methods
 * that the markup's switches and buttons are bound to by name. No fields or shared state are kept
 * in this class.
 */
using System;
using Xamarin.Forms;

namespace RendaNix.Pages
{
    public partial class NewDisplaySet : ContentPage

    {
        
        public NewDisplaySet()

        {
            // This builds the controls from the XAML and attaches their events to the handlers
            // below. Any handler name the markup references must therefore exist in this class, or
            // the page cannot be built.
            InitializeComponent();
        }

        /// <summary>
        /// The signature matches Switch.Toggled, where e.Value carries the switch's new on or off
        /// state.
        /// </summary>
        private void Handle_Toggled(object sender, ToggledEventArgs e)
        {
            
        }

        private void Handle_Toggled1(object sender, ToggledEventArgs e)
        {
            
        }

        private void Handle_Toggled2(object sender, ToggledEventArgs e)
        {
            
        }

        private void Handle_Toggled3(object sender, ToggledEventArgs e)
        {
           
        }

        private void Handle_Toggled4(object sender, ToggledEventArgs e)
        {
            
        }

        private void Handle_Toggled5(object sender, ToggledEventArgs e)
        {
            
        }

        private void Handle_Toggled6(object sender, ToggledEventArgs e)
        {
            
        }

        private void Handle_Toggled7(object sender, ToggledEventArgs e)
        {
            
        }

        private void Handle_Toggled8(object sender, ToggledEventArgs e)
        {
            
        }

        private void Handle_Toggled9(object sender, ToggledEventArgs e)
        {
           
        }

        private void Handle_Toggled10(object sender, ToggledEventArgs e)
        {
            
        }

        private void Handle_Toggled11(object sender, ToggledEventArgs e)
        {
           
        }

        private void Handle_Toggled12(object sender, ToggledEventArgs e)
        {
            
        }

        private void Handle_Toggled13(object sender, ToggledEventArgs e)
        {
            
        }

        private void Handle_Toggled14(object sender, ToggledEventArgs e)
        {
            
        }

        private void Handle_Toggled15(object sender, ToggledEventArgs e)
        {
            
        }

        private void Handle_Toggled16(object sender, ToggledEventArgs e)
        {
            
        }

        private void Handle_Toggled17(object sender, ToggledEventArgs e)
        {
            
        }

        /// <summary>
        /// The signature matches Button.Clicked, which passes plain EventArgs with no extra data.
        /// </summary>
        private void Handle_Clicked(object sender, EventArgs e)
        {
           
        }

        private void Handle_Clicked1(object sender, EventArgs e)
        {
           
        }
    }

}
