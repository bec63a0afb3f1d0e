// Stand-in for the publisher SDK's NPOptions.
using System.Collections.Generic;

namespace NPA
{
    public class NPOptions
    {
        public List<NPLoginType> DefaultLoginTypeList;
    }
}
