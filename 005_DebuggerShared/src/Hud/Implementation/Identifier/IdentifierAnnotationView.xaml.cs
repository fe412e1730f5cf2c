using System.Windows;
using System.Windows.Controls;

namespace DebuggerShared.Hud.Implementation.Identifier
{
    public partial class IdentifierAnnotationView
    {
        public static readonly DependencyProperty IsPreviewProperty = DependencyProperty.Register("IsPreview", typeof(bool), typeof(IdentifierAnnotationView), new PropertyMetadata(default(bool)));

        public IdentifierAnnotationView()
        {
            InitializeComponent();
        }

        public bool IsPreview
        {
            get { return (bool)GetValue(IsPreviewProperty); }
            set { SetValue(IsPreviewProperty, value); }
        }
    }
}
