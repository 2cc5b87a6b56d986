/*
 * Adds nothing to List<string>; it behaves exactly like one.
 */
using System.Collections.Generic;

namespace Lib
{
    public class StringList : List<string>
    {
    }
}
