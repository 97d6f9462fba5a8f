/*
 * Contract for one asynchronous check that yields a Boolean result.
 */
using System;
using System.Threading.Tasks;

namespace RendaNix
{
    public interface TouchIdInterface
    {
        Task<Boolean> touchIdValidation();
    }
}
