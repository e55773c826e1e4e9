/*
 * Creates a single shared Ninject StandardKernel on the first GetStandardKernel call and returns
 * that same instance on later calls.
 */
using Ninject;

namespace BRADENO.BusinessObjects
{
    public class NinjectKernel
    {
        private  static IKernel _kernel;

        public static IKernel GetStandardKernel()
        {
            if (_kernel == null)
            {
                _kernel = new StandardKernel();
            }

            return _kernel;
        }
    }
}
