/*
 * A user control with only its XAML-generated layout; the ContentProperty attribute names Children
 * as the target for content given in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using Mathematics;
using System.Windows.Markup;
namespace Project
{
    [ContentProperty("Children")]
    public partial class MathControl : UserControl
    { 
        public MathControl()
        {
            InitializeComponent();
        }
    }
} 
