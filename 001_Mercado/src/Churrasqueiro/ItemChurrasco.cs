/*
 * One shopping-list entry: its display name, its formatted amount with unit, and whether the user
 * ticked it.
 */
namespace Churrasqueiro
{
  public class ItemChurrasco
  {
    public string Nome { get; set; }
    public string Value { get; set; }
    public bool IsCheck { get; set; } = false;
  }
}
