/*
 * Builds a two-step indicator, with spell check active and grammar inactive, using upper-cased
 * resource labels bound through its view model.
 */
using GuiWInFrame.ViewModels;
using System.Collections.Generic;
using System.Windows.Controls;

namespace GuiWInFrame.GrammarCorrection.Views
{
  /// <summary>
  /// Interaction logic for StateIndicator.xaml
  /// </summary>
  public partial class StateIndicator : UserControl
  {
    public StateIndicator()
    {
      InitializeComponent();
      var stateViewModel = new StateIndicatorViewModel();
      stateViewModel.Items = new List<StateItem>()
      {
        new StateItem("1", Properties.Resource.SpellCheck.ToUpper(), IndicatorState.Active),
        new StateItem("2", Properties.Resource.Grammar.ToUpper(), IndicatorState.Inactive)
      };

      DataContext = stateViewModel;
    }

    /// <summary>
    /// Forwards to the view model, which identifies steps by the numbers "1" and "2".
    /// </summary>
    public void SetState(string number, IndicatorState state)
    {
      ((StateIndicatorViewModel)this.DataContext).SetState(number, state);
    }
  }
}
