/*
 * Supplies the base cache with fresh instances through T's parameterless constructor.
 */
namespace Xceed.SSH.Core
{
   public class GenericObjectCache<T> : ObjectCache<T> where T : class, new()
   {
      protected override T CreateObject ()
      {
         return new T();
      }

      public GenericObjectCache ()
      {
      }
   }
}
