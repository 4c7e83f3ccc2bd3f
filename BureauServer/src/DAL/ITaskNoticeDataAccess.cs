/*
 * Reads task notices, one by id or all as a list, checks IsEmpty, and inserts or updates one at a
 * time; this interface has no delete.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface ITaskNoticeDataAccess
	{
		TaskNotice GetTaskNotice(CommonParams commonParams, Guid taskNoticeId);

		List<TaskNotice> GetTaskNotices(CommonParams commonParams);

		bool IsEmpty(CommonParams commonParams);

		OpStatus UpdateTaskNotice(CommonParams commonParams, TaskNotice updatedTaskNotice);

		OpStatus InsertTaskNotice(CommonParams commonParams, TaskNotice newTaskNotice);
	}
}
