/*
 * A named list type that adds no members to List<T>.
 */
using System.Collections.Generic;

namespace Fenlalio.CommonLibrary.Collections
{
    public class CustomListDataContract<T> : List<T>
    {
    }
}
