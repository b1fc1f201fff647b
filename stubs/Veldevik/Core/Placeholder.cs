namespace Veldevik.Common { }
