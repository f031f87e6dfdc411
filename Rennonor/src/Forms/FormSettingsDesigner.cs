using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace Rennonor.Forms
{
  /// <summary>
  /// Binds a newly placed FormSettings component to its form
  /// </summary>
  internal class FormSettingsDesigner : ComponentDesigner
  {
    public override void OnSetComponentDefaults()
    {
      // cast the component to be a FormSettings object
      FormSettings settings = (FormSettings) this.Component;

      Form owner = Component.Site.Container.Components[0] as Form;
      if (owner == null)
        throw new ApplicationException("can only be placed on a Form object");

      settings.DesignerSetForm(owner);
    }
  }
}
