/*
 * Sets the row contract for GlobalConfig.ReadConfigs: a header check, then a fill that keeps or
 * rejects each row.
 */
using System.Collections.Generic;

public interface IConfig {
    bool CheckField(string[] header);
    bool SetConfig(Dictionary<string, string> row);
}
