/*
 * Maps one row of an SQLite table holding an integer key and a string value.
 */
using SQLite;

namespace HiveMonitoring.Models
{
    [Table("catalystLocalStorage")]
    public class KeyValueModel
    {
        [PrimaryKey, Column("key")]
        public int Key { get; set; }

        [Column("value")]
        public string Value { get; set; }

    }
}
