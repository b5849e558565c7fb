namespace TransferService.Application.Models.TransferableEntities.PublicKeys
{
    /// <summary>
    /// This class represents DVR public key transferable entity.
    /// </summary>
    public class DvrPublicKey: TransferableEntityBase
    {
        /// <summary>
        /// Gets or sets file descriptor.
        /// </summary>
        public FileDescriptor FileDescriptor { get; set; }

        /// <summary>
        /// Throws if FileDescriptor has not been set when the size is first read.
        /// </summary>
        protected override decimal CalculateEntitySize() => this.FileDescriptor.Size;
    }
}
