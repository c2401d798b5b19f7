/*
 * Anything with an editable name and a float time position.
 */
using System;

namespace Ralralin
{
    public interface INamedObject
    {
        String Name { get; set; }
        float Time { get; set; }
    }
}
