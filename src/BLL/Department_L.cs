using System;

namespace BLL
{
    public class Department_L
    {
        public Model.Department GetDepartment(string guid)
        {
            throw new NotImplementedException();
        }
    }
}
