using System;
using System.Collections.Generic;

namespace AmsDocument_bm
{
    public class BMandCol
    {
        public bool GetBM(string ejbmdm, string userName, string tableName, out Dictionary<string, string> dbm, out Dictionary<string, string> map2, out Dictionary<string, string> sort, out Dictionary<string, string> map4, out string msg)
        {
            throw new NotImplementedException();
        }

        public bool GetWordFiled(Dictionary<string, string> fields, string notWord, out List<string> wordList, out string msg)
        {
            throw new NotImplementedException();
        }

        public bool GetColumnWithBM_Width_Align_Sort_Search_NotOne(Dictionary<string, string> dbm, Dictionary<string, string> sort, Dictionary<string, string> search, string notCols, string firstCol, ref string colname, ref string cols, out string msg)
        {
            throw new NotImplementedException();
        }
    }
}
