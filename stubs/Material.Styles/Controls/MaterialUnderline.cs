// Stands in for Material.Styles' MaterialUnderline: only named by a style selector in App.axaml
// (ComboBox /template/ controls|MaterialUnderline#PART_Underline); no template here holds one.
using Avalonia.Controls;

namespace Material.Styles.Controls;

public class MaterialUnderline : Control
{
}
