/*
 * Extension methods on a Xamarin.Forms Grid that place a view into a cell. AddChild checks
 * position and spans, sets the view's attached row and column values, and then adds it to the
 * grid's children. CreateHelper forwards to Help.CreateHelper with column before row and
 * columnspan before rowspan.
 */
using System;

using Xamarin.Forms;

namespace XamarinTest
{
    public static class GridExtension
    {
        public static void AddChild(this Grid grid, View view, int row, int column, int rowspan = 1, int columnspan = 1)
        {
            // Rows and columns may be zero but not negative, and spans must be at least 1. The
            // null check on the view comes last, so a null view given with a bad row reports the
            // row.
            if (row < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(row));
            }

            if (column < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(column));
            }

            if (rowspan <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(rowspan));
            }

            if (columnspan <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(columnspan));
            }

            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            // The attached row and column values are set before the view is added, so it joins the
            // grid already assigned to its cell.
            Grid.SetRow(view, row);
            Grid.SetRowSpan(view, rowspan);
            Grid.SetColumn(view, column);
            Grid.SetColumnSpan(view, columnspan);
            grid.Children.Add(view);
        }

        /// <summary>
        /// Help.CreateHelper in the argument order of AddChild: row, column, rowspan, columnspan.
        /// </summary>
        public static View CreateHelper(this Grid grid, View view, string helpid, int row, int column, int rowspan = 1, int columnspan = 1)
        {
            return Help.CreateHelper(grid, view, helpid, column, row, columnspan, rowspan);
        }

    }
}
