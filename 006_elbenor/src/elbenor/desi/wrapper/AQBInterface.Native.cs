namespace elbenor.desi.wrapper
{
    public partial class AQBInterface
    {
        /// <summary>Releases the native interface, if any, and marks the database closed; a repeated call does nothing.</summary>
        public unsafe void Close()
        {
            if (_pAQBInterface != null)
            {
                elbenor.desi.AQBInterface.Destroy(_pAQBInterface);
                std.delete.Invoke(_pAQBInterface);
                _pAQBInterface = null;
            }
            _isOpened = false;
        }
    }
}
