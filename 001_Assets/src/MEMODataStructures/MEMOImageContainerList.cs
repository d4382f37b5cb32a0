using System.Collections.Generic;
using MEMODataStructures;

// the albums the chosen patient may see, as the server listed them
public class MEMOImageContainerList
{
    public List<MEMOImageContainer> MEMOImageContainers = new List<MEMOImageContainer>();
}
