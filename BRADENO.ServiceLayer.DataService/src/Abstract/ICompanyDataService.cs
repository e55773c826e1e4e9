/*
 * Contract for storing companies by GlobalId: fetch one, list all with an option to fully load
 * them, save synchronously or asynchronously with an optional notification skip and data path, and
 * remove one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BRADENO.BusinessObjects;

namespace BRADENO.ServiceLayer.DataService.Abstract
{
    public interface ICompanyDataService
    {
        Company Get(Guid globalId);

        IEnumerable<Company> Get(Boolean fullyLoadItems);

        Task<IEnumerable<Company>> GetAsync(Boolean fullyLoadItems);

        Task SaveAsync(Company company, Boolean skipNotificationOnSave = false, string dataPath = null);

        void Save(Company company, Boolean skipNotificationOnSave = false, string dataPath = null);
        void RemoveAsync(Guid globalId);
    }
} 
