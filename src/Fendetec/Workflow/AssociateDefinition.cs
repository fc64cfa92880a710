/*
 * Reads workflow definition associations from the config database. load fetches one association
 * row and keeps it as datarow, and the read-only properties pick columns from that row by
 * position, giving null, or 0 for param_mapping, when no row is held. GetAssociations lists
 * associations for the definitionid of the loaded row, so it depends on load having run first.
 * MappedParam and GetWorkitemID are independent queries that return their results through out
 * parameters and the db return code.
 */
using System;
using System.Data;
namespace Fendetec.Workflow
{
	public class AssociateDefinition: IDisposable
	{
		#region Constructor & Destructor

		Fendetec.Util.karomidb obj_db;
		Fendetec.Security.user obj_user;
		/// <summary>
		/// The single cached association row that all the column properties read.
		/// </summary>
		DataRow obj_row;
		public Fendetec.Util.karomidb db{get{return obj_db;}set{obj_db=value;}}
		public Fendetec.Security.user loggedinuser{get{return obj_user;}set{obj_user=value;}}
		public DataRow datarow{get{return obj_row;}set{obj_row=value;}}

		~AssociateDefinition()
		{
			Dispose(false);
		}
		private bool IsDisposed;
		#endregion

		#region Public Interface

		/// <summary>
		/// Doubles each single quote for use inside a quoted SQL literal; null stays null and adds
		/// nothing when concatenated.
		/// </summary>
		private static string SqlValue(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		//Loads the AssociateDefinition Definition
		public int load(string associationID)
		{
			DataSet objDataSet=null;
			string strSQL=string.Empty;
			int returncode=-1;
			try
			{
				// With an empty or null id no query runs and objDataSet stays null, so reading
				// Tables below throws; the catch logs it and -1 is returned with obj_row left as
				// it was.
				if(associationID != "" && associationID!=null)
				{
					strSQL="select wf_def_associations.association_id,wf_def_associations.definition_id,wf_def_associations.association_name,wf_def_associations.confirm_msg,wf_def_associations.asoc_definitionid,wf_def_associations.param_mapping,wf_def_associations.activity_id,a.definition_name,b.definition_name from " + obj_db.configdb + "wf_def_associations wf_def_associations " + obj_db.nolock + " inner join " + obj_db.configdb + "wf_definition  a " + obj_db.nolock + " on wf_def_associations.association_id='" + SqlValue(associationID) + "' and wf_def_associations.definition_id=a.definition_id inner join " + obj_db.configdb + "wf_definition b " + obj_db.nolock + " on wf_def_associations.definition_id=b.definition_id";
					returncode=obj_db.GetDataSet(strSQL,out objDataSet);
				}
				if(objDataSet.Tables[0].Rows.Count>0)
				{
					// Only the first matching row is kept.
					obj_row=objDataSet.Tables[0].Rows[0];
				}
				else
				{
					obj_row=null;
				}

				if(objDataSet!=null) {objDataSet.Dispose();}
				objDataSet=null;
			}
			catch(Exception e)
			{
				obj_db.logerror(e,"Fendetec.Workflow.AssociateWorkflow.load",strSQL);
			}
			return returncode;
		}
		/// <summary>
		/// True only when a row is held and its table still contains rows; all column properties
		/// below depend on it.
		/// </summary>
		public bool ifexists
		{
			get
			{
				if(obj_row != null && obj_row.Table.Rows.Count>0)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Column positions follow load's select list: 0 association_id, 1 definition_id, 2
		/// association_name, 3 confirm_msg, 4 asoc_definitionid, 5 param_mapping, 6 activity_id.
		/// </summary>
		public string id
		{
			get
			{
				if(ifexists)
				{
					return obj_row[0].ToString();
				}
				return null;
			}
		}

		public string name
		{
			get
			{
				if(ifexists)
				{
					return obj_row[2].ToString();
				}
				return null;
			}
		}

		public string confirm_msg
		{
			get
			{
				if(ifexists)
				{
					return obj_row[3].ToString();
				}
				return null;
			}
		}



		public string definitionid
		{
			get
			{
				if(ifexists)
				{
					return obj_row[1].ToString();
				}
				return null;
			}
		}

		public string asoc_definitionid
		{
			get
			{
				if(ifexists)
				{
					return obj_row[4].ToString();
				}
				return null;
			}
		}

		public int param_mapping
		{
			get
			{

				if(ifexists)
				{
					// A NULL column becomes an empty string, which Convert.ToInt32 rejects with a
					// FormatException.
					return Convert.ToInt32(obj_row[5].ToString());
				}
				return 0;
			}
		}

		public string activityid
		{
			get
			{
				if(ifexists)
				{
					return obj_row[6].ToString();
				}
				return null;
			}
		}

		public int GetAssociations(out DataSet objDataSet)
		{
			string strSQL=string.Empty;
			int returncode=-1;
			objDataSet=null;
			try
			{
				// With no row loaded, definitionid is null and the filter compares against an
				// empty literal. The left outer join keeps associations whose target definition is
				// missing, and this select list has no param_mapping column, so positions differ
				// from load's.
				strSQL="select wf_def_associations.association_id,wf_def_associations.definition_id,wf_def_associations.association_name,wf_def_associations.confirm_msg,wf_def_associations.asoc_definitionid,wf_def_associations.activity_id,a.definition_name,b.definition_name from " + obj_db.configdb + "wf_def_associations wf_def_associations " +obj_db.nolock + " inner join " + obj_db.configdb + "wf_definition a " + obj_db.nolock + " on wf_def_associations.definition_id='" + SqlValue(definitionid) + "' and wf_def_associations.definition_id=a.definition_id left outer join " + obj_db.configdb + "wf_definition b " + obj_db.nolock + " on wf_def_associations.asoc_definitionid=b.definition_id";
				returncode=obj_db.GetDataSet(strSQL,out objDataSet);
			}
			catch(Exception e)
			{
				obj_db.logerror(e,"Fendetec.Workflow.AssociateWorkflow.GetAssociations",strSQL);
			}
			return returncode;
		}

		public int MappedParam(string associationID,string definitionID,out DataSet objDataSet)
		{
			objDataSet=null;
			string strSQL=string.Empty;
			int returncode=-1;
			try
			{
				// Lists the definition's parameters that pass the type and access filters; because
				// the association side is a left join, a parameter with no mapping for this
				// association yields null columns.
				strSQL="select wf_def_assoc_param.parameter_id,wf_def_assoc_param.assoc_param from " +  obj_db.configdb + "wf_definition_parameter wf_definition_parameter " + obj_db.nolock + " inner join " + obj_db.configdb + "wf_definition_process wf_definition_process " + obj_db.nolock + " on  wf_definition_process.definition_id='" + SqlValue(definitionID) + "' and wf_definition_process.process_id=wf_definition_parameter.process_id  and wf_definition_process.access_type=1 and wf_definition_parameter.parameter_type=1 and ismultiple=0  left outer join " + obj_db.configdb + "wf_def_assoc_param wf_def_assoc_param " + obj_db.nolock + " on wf_def_assoc_param.association_id='" + SqlValue(associationID) + "' and wf_definition_parameter.parameter_id=wf_def_assoc_param.assoc_param";
				returncode=obj_db.GetDataSet(strSQL,out objDataSet);
			}
			catch(Exception e)
			{
				obj_db.logerror(e,"Fendetec.Workflow.AssociateWorkflow.mapped_param",strSQL);
			}
			return returncode;
		}

		public int GetWorkitemID(string packageID,string definitionID,string activityID,out string workitemID)
		{
			workitemID=string.Empty;
			string strSQL=string.Empty;
			int returncode=-1;
			try
			{
				// Matches the work item on the given activity in an instance of the given package
				// and process, reading from datadb rather than configdb.
				strSQL="select wf_workitem.workitem_id from " + obj_db.datadb + "wf_workitem wf_workitem," + obj_db.datadb + "wf_instance wf_instance " +obj_db.nolock + " where wf_instance.package_id='" + SqlValue(packageID) + "' and wf_instance.process_id='" + SqlValue(definitionID) + "' and  wf_instance.instance_id=wf_workitem.instance_id and wf_workitem.activity_id='" + SqlValue(activityID) + "'";
				returncode=obj_db.GetSingleValue(strSQL,0,ref workitemID);
			}
			catch(Exception e)
			{
				obj_db.logerror(e,"Fendetec.Workflow.AssociateWorkflow.getworkitemid",strSQL);
			}
			return returncode;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Clears the user and db references only; the cached row stays, so the properties still
		/// answer after disposal.
		/// </summary>
		protected virtual void Dispose(bool disposedStatus)
		{

			if(!IsDisposed)
			{
				if(disposedStatus)
				{
					obj_user=null;
					obj_db=null;
					IsDisposed=true;
				}
			}
		}

		public void Dispose()
		{

			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
