namespace BelviLix.Plugins.Models.Spaces
{
    /// <summary>
    /// A product placed in a room, and what is to be done with it.
    /// </summary>
    public class ProductInstance
    {
        /// <summary>
        /// What is to be done with a product instance.
        /// </summary>
        public enum OperationType
        {
            /// <summary>Insert the product.</summary>
            INSERT,

            /// <summary>Update the product.</summary>
            UPDATE,

            /// <summary>Replace the product with another one.</summary>
            REPLACE,
        }

        /// <summary>
        /// Gets or sets the id: the handle of the product in the drawing.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the product family key.
        /// </summary>
        public string FamilyId { get; set; }

        /// <summary>
        /// Gets or sets the product (variant) key.
        /// </summary>
        public string VariantId { get; set; }

        /// <summary>
        /// Gets or sets the user code.
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// Gets or sets the BelviLix system id.
        /// </summary>
        public string SystemId { get; set; }

        /// <summary>
        /// Gets or sets what is to be done with the product.
        /// </summary>
        public OperationType Operation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the product is to be deleted.
        /// </summary>
        public bool Deleted { get; set; }
    }
}
