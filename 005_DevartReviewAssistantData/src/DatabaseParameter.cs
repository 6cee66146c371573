/*
 * Stores one named string value per row; Key is the primary key, so each key is unique.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Devart.ReviewAssistant.Data
{
  public class DatabaseParameter
  {
    [Key]
    public virtual string Key { get; set; }
    public virtual string Value { get; set; }
  }
}
