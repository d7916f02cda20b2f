/*
 * Pairs a grid column name with its value type; ItemPodcast.Columns keeps them in the order of
 * each row.
 */
using System;

namespace Evvinor.Plugin.DevicePodcast.Model
{
    public class ItemColumn
    {
        public ItemColumn(string columnName, Type dataType)
        {
            this.ColumnName = columnName;
            this.DataType = dataType;
        }

        public string ColumnName { get; private set; }
        public Type DataType { get; private set; }
    }
}
