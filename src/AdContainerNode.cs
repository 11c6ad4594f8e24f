/*
 * Tree node that wraps an Active Directory container, showing its name and picking an image index
 * from its class name; the Container property returns the wrapped object.
 */
using System.Windows.Forms;
using SpecopsSoft.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor
{
    class AdContainerNode : TreeNode
    {
        private readonly ADContainer container;

        public AdContainerNode(ADContainer container)
        {
            // A null container leaves the text unset and Container returning null.
            if (container != null)
            {
                this.container = container;
                Text = container.Name;

                // Domains return here and keep the node's default image indices.
                if (this.container is Domain)
                    return;

                if (this.container.ClassName == "container")
                {
                    ImageIndex = 1;
                    SelectedImageIndex = 1;
                }
                else
                {
                    ImageIndex = 2;
                    SelectedImageIndex = 2;
                }
            }
        }

        public ADContainer Container
        {
            get
            {
                return container;
            }
        }
    }
}
