using System;
using System.Windows.Markup;
using BureauServer.Selections;

namespace Bureau
{
    /// <summary>
    /// The RBValue of a selection radio button in XAML: {Main:RBUseSelection Expr=1} is the button
    /// that uses the selection, Expr=0 the one that does not.
    /// </summary>
    [MarkupExtensionReturnType(typeof(SelectionBase.RBUseSelection))]
    public class RBUseSelectionExtension : MarkupExtension
    {
        public int Expr { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Expr != 0 ? SelectionBase.RBUseSelection.UseSelection : SelectionBase.RBUseSelection.NoSelection;
        }
    }
}
