/*
 * Builds a grid with one button per map, numbered 1 to count, and closes with an OK result whose
 * value is the clicked button's map id. Rows and columns are added while the buttons are placed: 3
 * columns when count is divisible by 3, otherwise 2. A count of 0 adds no rows, columns or
 * buttons.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using TalmeLia.l18n;
using TalmeLia.Models.Maps;
using SparkLibrary.NET.Dialogs;

namespace TalmeLia.Views.Dialogs.Maps;

public partial class SelectMapToReplaceDialog : DialogControl
{
    public SelectMapToReplaceDialog() : this(null, MapType.MAP_TIMING, 0)
    {

    }

    public SelectMapToReplaceDialog(DialogHostControl? parent, MapType type, uint count) : base(parent)
    {
        InitializeComponent();

        // Counts the rows added so far. Each button goes in the last added row, which exists
        // because column 0 always comes first in a row.
        uint gridRowCount = 0;
        uint col = 0;

        for (uint i = 0; i < count; i++)
        {
            // Divisibility by 3 is tested first, so 6 maps give 3 columns by 2 rows, and 4 maps
            // give 2 by 2. Any other count takes 2 columns, so 5 maps give 2 by 3.
            if (count % 3 == 0)
            {
                col = i % 3;
                if (col == 0)
                {
                    GridMaps.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                    gridRowCount++;
                }

                if (i < 3)
                {
                    GridMaps.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
                }
            }
            else
            {
                col = i % 2;
                if (col == 0)
                {
                    GridMaps.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                    gridRowCount++;
                }

                // Only first-row items add columns, so a count of 1 gets a single column.
                if (i < 2)
                {
                    GridMaps.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
                }
            }

            // Map ids start at 1, so loop index 4 becomes map 5.
            uint mapId = i + 1;

            Button mapButton = new Button();
            mapButton.Tag = mapId;
            mapButton.Name = "ButtonMap_" + mapId;
            mapButton.Content = string.Format(l18n.Resources.MapId, mapId.ToString());
            mapButton.Click += ButtonMap_Click;

            Grid.SetRow(mapButton, (int)gridRowCount - 1);
            Grid.SetColumn(mapButton, (int)col);

            GridMaps.Children.Add(mapButton);
        }
    }

    private void ButtonMap_Click(object? sender, RoutedEventArgs e)
    {
        // Tag holds the map id set in the constructor; a sender that is not a Button closes with a
        // null value.
        object? tag = (sender as Button)?.Tag;
        Close(new DialogResult(DialogResult.ResultType.OK, tag));
    }
}
